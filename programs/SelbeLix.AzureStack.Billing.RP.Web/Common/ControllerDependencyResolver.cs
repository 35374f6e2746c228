/*
 * Builds the billing provider's Web API controllers by hand, acting as the framework's dependency
 * resolver. When the framework asks for a controller type, GetService matches it against a fixed
 * list and constructs the controller together with a new provider, so no controller or provider
 * instance is reused between calls. The resolver keeps no state and serves as its own scope. Any
 * type it does not know is left to the framework's defaults by returning null or an empty list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web.Http.Dependencies;
using SelbeLix.AzureStack.Billing.RP.Web.ApiControllers.Admin;
using SelbeLix.AzureStack.Billing.RP.Web.ApiControllers.Tenant;
using SelbeLix.AzureStack.Billing.RP.Web.ApiControllers;
using SelbeLix.AzureStack.Billing.RP.Web.Providers;
using SelbeLix.AzureStack.Billing.RP.Web.Repositories;

namespace SelbeLix.AzureStack.Billing.RP.Web.Common
{
    internal class ControllerDependencyResolver : IDependencyResolver
    {
        /// <summary>
        /// Returning this makes the per-request scope the resolver itself. Because Dispose does
        /// nothing, disposing the scope at the end of a request does not affect later requests.
        /// </summary>
        public IDependencyScope BeginScope()
        {
            return this;
        }

        public object GetService(Type serviceType)
        {
            // Each check passes when serviceType is the named controller or derives from it, and
            // the first passing check wins. The order of these blocks therefore matters if one
            // controller type ever derives from another.
            if (typeof(TenantBillingOverviewController).IsAssignableFrom(serviceType))
            {
                return new TenantBillingOverviewController(new BillingOverviewProvider());
            }

            if (typeof(SubscriptionsController).IsAssignableFrom(serviceType))
            {
                // This is the one two-level chain: the controller gets a SubscriptionProvider,
                // which in turn gets its own new SubscriptionRepository.
                return new SubscriptionsController(new SubscriptionProvider(new SubscriptionRepository()));
            }

            if (typeof(AdminQuotaController).IsAssignableFrom(serviceType))
            {
                // QuotaProvider, LicenseProvider and UserCreditsProvider each back both an admin
                // and a tenant controller. Every call still builds a separate provider instance.
                return new AdminQuotaController(new QuotaProvider());
            }

            if (typeof(AdminUserCreditsController).IsAssignableFrom(serviceType))
            {
                return new AdminUserCreditsController(new UserCreditsProvider());
            }

            if (typeof(AdminPricingProfilesController).IsAssignableFrom(serviceType))
            {
                return new AdminPricingProfilesController(new AdminPricingProfileProvider());
            }

            if (typeof(AdminSettingsController).IsAssignableFrom(serviceType))
            {
                return new AdminSettingsController(new AdminSettingsProvider());
            }

            if (typeof(AdminUserProfileController).IsAssignableFrom(serviceType))
            {
                return new AdminUserProfileController(new AdminUserProfileProvider());
            }

            if (typeof(AdminLicenseController).IsAssignableFrom(serviceType))
            {
                return new AdminLicenseController(new LicenseProvider());
            }

            if (typeof(AdminUsageHistoryController).IsAssignableFrom(serviceType))
            {
                return new AdminUsageHistoryController(new AdminUsageHistoryProvider());
            }

            if (typeof(AdminInvoicesController).IsAssignableFrom(serviceType))
            {
                return new AdminInvoicesController(new AdminInvoiceProvider());
            }

            if (typeof(AdminCspController).IsAssignableFrom(serviceType))
            {
                // CspProvider is the only provider given a constructor flag: true here for the
                // admin controller and false for TenantCspController below. The same class
                // otherwise serves both.
                return new AdminCspController(new CspProvider(true));
            }

            if (typeof(TenantCspController).IsAssignableFrom(serviceType))
            {
                return new TenantCspController(new CspProvider(false));
            }

            if (typeof(TenantQuotaController).IsAssignableFrom(serviceType))
            {
                return new TenantQuotaController(new QuotaProvider());
            }

            if (typeof(TenantBillingHistoryController).IsAssignableFrom(serviceType))
            {
                return new TenantBillingHistoryController(new BillingHistoryProvider());
            }

            if (typeof(TenantInvoicesController).IsAssignableFrom(serviceType))
            {
                return new TenantInvoicesController(new InvoiceProvider());
            }

            if (typeof(TenantLicenseController).IsAssignableFrom(serviceType))
            {
                return new TenantLicenseController(new LicenseProvider());
            }

            if (typeof(TenantUserCreditsController).IsAssignableFrom(serviceType))
            {
                return new TenantUserCreditsController(new UserCreditsProvider());
            }

            if (typeof(BillingMetricsController).IsAssignableFrom(serviceType))
            {
                // This is the only controller constructed without a provider.
                return new BillingMetricsController();
            }

            if (typeof(MeteredResourceController).IsAssignableFrom(serviceType))
            {
                return new MeteredResourceController(new MeteredResourceProvider());
            }

            if (typeof(UsageAggregationStatusController).IsAssignableFrom(serviceType))
            {
                return new UsageAggregationStatusController(new UsageAggregationStatusProvider());
            }

            if (typeof(AdminNotificationsController).IsAssignableFrom(serviceType))
            {
                return new AdminNotificationsController(new AdminNotificationsProvider());
            }

            if (typeof(TenantNotificationsController).IsAssignableFrom(serviceType))
            {
                return new TenantNotificationsController(new TenantNotificationsProvider());
            }

            if (typeof(TenantUsageAndQuotaController).IsAssignableFrom(serviceType))
            {
                return new TenantUsageAndQuotaController(new TenantUsageAndQuotaProvider());
            }

            if (typeof(AdminUsageAndQuotaController).IsAssignableFrom(serviceType))
            {
                return new AdminUsageAndQuotaController(new AdminUsageAndQuotaProvider());
            }

            if (typeof(AdminOverviewController).IsAssignableFrom(serviceType))
            {
                return new AdminOverviewController(new AdminOverviewProvider());
            }

            // Null tells Web API that the resolver has no instance, so the framework falls back to
            // its default creation for that type. This includes any controller missing from the
            // list above.
            return null;
        }

        public IEnumerable<object> GetServices(Type serviceType)
        {
            // Contributes no instances, so multi-instance lookups rely only on the framework's own
            // registered services.
            return Enumerable.Empty<object>();
        }

        public void Dispose()
        {
        }
    }
}
