/*
 * Wires the contact module into dependency injection: cache setup driven by configuration, then
 * repositories, services and a partner after-save interceptor, each with a new instance per
 * resolve.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using GALREVAN.BaseContact.Business.ResContact;
using GALREVAN.BaseContact.Business.ResPartners;
using GALREVAN.BaseContact.Business.ResPartners.Interceptors;
using GALREVAN.BaseService.Business.Implementations;
using GALREVAN.BaseService.Business.Interfaces;
using GALREVAN.Framework.Cache.Integrations;


namespace GALREVAN.BaseService.Business;

public static class ServiceCollectionExtensions
{
    /// <summary>
    /// Returns the same collection it received so calls can be chained.
    /// </summary>
    public static IServiceCollection RegisterBaseContactComponents(this IServiceCollection services, IConfiguration configuration)
    {
        // The configuration argument is used only here, by the cache registration.
        services.RegisterCacheComponents(configuration);

        services.AddTransient<IResContactRepository, ResContactRepository>();
        services.AddTransient<IResContactService, ResContactService>();

        // AddTransient appends rather than replaces, so other interceptor registrations can
        // coexist alongside this logging one.
        services.AddTransient<IRespartnerAfterSavedInterceptor, LogRespartnerAfterSavedInterceptor>();


        services.AddTransient<IResPartnerRepository, ResPartnerRepository>();
        // Fully qualified because a type named ResPartnerService may also be reachable through the
        // imported GALREVAN.BaseService namespaces; this pins the contact module's implementation.
        services.AddTransient<IResPartnerService, GALREVAN.BaseContact.Business.ResPartners.ResPartnerService>();

        return services;
    }
}
