/*
 * Runs before application start through WebActivatorEx and wires the lazily built Unity container
 * from UnityConfig into MVC filter attributes, MVC dependency resolution, Web API dependency
 * resolution and per-request lifetimes. Shutdown disposes that same container, so both methods act
 * on one shared instance.
 */
using System.Linq;
using System.Web;
using System.Web.Http;
using System.Web.Mvc;

using SelbeLix.WAP.Billing.Api;

using Microsoft.Practices.Unity.Mvc;
using Microsoft.Web.Infrastructure.DynamicModuleHelper;

using WebActivatorEx;

[assembly: WebActivatorEx.PreApplicationStartMethod(typeof(UnityWebActivator), "Start")]
[assembly: ApplicationShutdownMethod(typeof(UnityWebActivator), "Shutdown")]

namespace SelbeLix.WAP.Billing.Api
{
    /// <summary>Provides the bootstrapping for integrating Unity with ASP.NET MVC.</summary>
    public static class UnityWebActivator
    {
        /// <summary>Integrates Unity when the application starts.</summary>
        public static void Start() 
        {
            var container = UnityConfig.GetConfiguredContainer();

            // Swaps the default MVC filter attribute provider for Unity's so that filter
            // attributes get their dependencies; First throws if the default provider is already
            // gone, so Start is meant to run once.
            FilterProviders.Providers.Remove(FilterProviders.Providers.OfType<FilterAttributeFilterProvider>().First());
            FilterProviders.Providers.Add(new UnityFilterAttributeFilterProvider(container));

            DependencyResolver.SetResolver(new UnityDependencyResolver(container));
            System.Web.Http.GlobalConfiguration.Configuration.DependencyResolver = new WebApiUnityDependencyResolver(container);

            // PerRequestLifetimeManager, used by every registration in UnityConfig, relies on this
            // module to tie instances to a single HTTP request.
            DynamicModuleUtility.RegisterModule(typeof(UnityPerRequestHttpModule));
        }

        /// <summary>Disposes the Unity container when the application is shut down.</summary>
        public static void Shutdown()
        {
            var container = UnityConfig.GetConfiguredContainer();
            container.Dispose();
        }
    }
}
