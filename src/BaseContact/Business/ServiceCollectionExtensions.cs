using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using GALREVAN.Framework.Cache.Integrations;

namespace GALREVAN.BaseContact.Business;

public static class ServiceCollectionExtensions
{
    /// <summary>
    /// Registers the cache components and the scoped repositories and services for contacts and
    /// partners.
    /// </summary>
    public static IServiceCollection RegisterBaseContactComponents(
        this IServiceCollection services,
        IConfiguration configuration)
    {
        // Register Cache Components
        services.RegisterCacheComponents(configuration);

        #region ResContact Business

        services.AddScoped<ResContact.IResContactRepository, ResContact.ResContactRepository>();
        services.AddScoped<ResContact.IResContactService, ResContact.ResContactService>();
        #endregion

        #region ResPartners Business
        // Partner lookups resolve to the Dapper-backed repository, which overrides the list
        // queries of the EF repository it derives from.
        services.AddScoped<ResPartners.IResPartnerRepository, ResPartners.ResPartnerDapperRepository>();
        services.AddScoped<ResPartners.IResPartnerService, ResPartners.ResPartnerService>();

        #endregion

        return services;
    }
}
