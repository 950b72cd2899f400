/*
 * Registers the cache components and the scoped repositories, services, interceptors and factory
 * for contacts, partners and partner-to-user mappings, then returns the same collection so calls
 * can be chained.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using GALREVAN.Framework.Cache.Integrations;

namespace GALREVAN.BaseContact.Business;

public static class ServiceCollectionExtensions
{
    /// <summary>
    /// Cache registration runs first and reads configuration. Every business component here is
    /// scoped, so one instance is shared within each dependency-injection scope.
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
        services.AddScoped<ResContact.Interceptors.IResContactAfterSavedInterceptor, ResContact.Interceptors.LogResContactAfterSavedInterceptor>();
        services.AddScoped<ResContact.Interceptors.IResContactAfterDeletedInterceptor, ResContact.Interceptors.LogResContactAfterDeletedInterceptor>();
        #endregion

        #region ResPartners Business
        // Partner repository requests resolve to the Dapper-based repository, whose listing
        // queries run as SQL on the EF Core connection while its other members come from the EF
        // repository it extends.
        services.AddScoped<ResPartners.IResPartnerRepository, ResPartners.ResPartnerDapperRepository>();
        services.AddScoped<ResPartners.IResPartnerService, ResPartners.ResPartnerV2Service>();
        // These interceptor interfaces use the Respartner spelling, which must match exactly when
        // they are injected.
        services.AddScoped<ResPartners.Interceptors.IRespartnerAfterSavedInterceptor, ResPartners.Interceptors.LogRespartnerAfterSavedInterceptor>();
        services.AddScoped<ResPartners.Interceptors.IRespartnerAfterDeletedInterceptor, ResPartners.Interceptors.LogRespartnerAfterDeletedInterceptor>();
        services.AddScoped<IResPartnerFactory, ResPartnerFactory>();

        #endregion

        #region ResPartnerMapUser Business
        services.AddScoped<IResPartnerMapUserRepository, ResPartnerMapUser.ResPartnerMapUserRepository>();
        services.AddScoped<IResPartnerMapUserService, ResPartnerMapUser.ResPartnerMapUserService>();
        #endregion

        return services;
    }
}
