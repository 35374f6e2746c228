using System;
using Unity;
using Unity.Injection;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Persistence.Sql;
using Microsoft.Practices.Unity.Mvc;
using SelbeLix.Billing.WAP.Services.Contracts;
using SelbeLix.Billing.WAP.Services;
using System.Web;

namespace SelbeLix.WAP.Billing.Api
{
    /// <summary>
    /// Specifies the Unity configuration for the main container.
    /// </summary>
    public class UnityConfig
    {
        #region Unity Container

        /// <summary>
        /// Lazy builds and registers the container once, on first access, in a thread-safe way.
        /// </summary>
        private static Lazy<IUnityContainer> container =
            new Lazy<IUnityContainer>(() =>
            {
                var _container = new UnityContainer();
                RegisterTypes(_container);
                return _container;
            });

        /// <summary>
        /// Gets the configured Unity container.
        /// </summary>
        public static IUnityContainer GetConfiguredContainer()
        {
            return container.Value;
        }
        #endregion

        /// <summary>Registers the type mappings with the Unity container.</summary>
        /// <param name="container">The unity container to configure.</param>
        /// <remarks>There is no need to register concrete types such as controllers or API controllers (unless you want to 
        /// change the defaults), as Unity allows resolving a concrete type even if it was not previously registered.</remarks>
        public static void RegisterTypes(IUnityContainer container)
        {


            // The database setting is read for the current thread once per request and shared by
            // everything resolved in that request.
            container.RegisterType<DatabaseSetting>(new PerRequestLifetimeManager(), new InjectionFactory(c => { return RPSettingsService.GetDatabaseSettingForCurrentThread(); }));
            // Per-request lifetimes depend on UnityPerRequestHttpModule, registered in
            // UnityWebActivator.Start; resolving these outside a request fails.
            container.RegisterType<ISelbeLixBillingRepositoryFactory, CABillingRepoFactory>(new PerRequestLifetimeManager());
            container.RegisterType<IInvoiceService, InvoiceService>(new PerRequestLifetimeManager());
            container.RegisterType<IWhcmsProviderService, WhmcsProviderService>(new PerRequestLifetimeManager());
            
            container.RegisterType<IPdfGeneratorService, PdfGeneratorService>(new PerRequestLifetimeManager());
            container.RegisterType<ISubscriptionsService, SubscriptionsService>(new PerRequestLifetimeManager());
            container.RegisterType<IUserProfileService, UserProfileService>(new PerRequestLifetimeManager());
        }
    }
}
