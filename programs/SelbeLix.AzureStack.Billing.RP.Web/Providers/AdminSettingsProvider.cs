/*
 * Passes admin settings reads and per-section writes through to the billing back end, using one
 * admin client created when the provider is constructed. Each method awaits exactly one client
 * call and adds no validation, caching or error handling, so any failure from the client reaches
 * the caller as thrown.
 */
namespace SelbeLix.AzureStack.Billing.RP.Web.Providers
{
    using System;
    using System.Threading.Tasks;
    using SelbeLix.WAP.Billing.ApiClient;
    using Microsoft.Azure.ResourceProvider.Contracts;
    using Contracts;
    using SelbeLix.WAP.Billing.Common;
    using SelbeLix.WAP.Billing.Common.Contracts;
    using SelbeLix.AzureStack.Billing.RP.Web.Common;
    using SelbeLix.WAP.Billing.Common.Settings;
    
    /// <summary>
    /// Reads and writes billing settings; each settings section is updated by its own call, so one
    /// update leaves the other sections untouched.
    /// </summary>
    internal class AdminSettingsProvider
    {
        /// <summary>
        /// Built once in the constructor and shared by every method; the provider holds no other
        /// state.
        /// </summary>
        private readonly SelbeLixBillingAdminClient adminClient;

        internal AdminSettingsProvider()
        {
            // The Uri constructor throws if the configured base address is null or not an absolute
            // URI, so a bad setting fails here at construction rather than on the first request.
            var baseUri = new Uri(BillingRpConfiguration.BillingMainRpEndpointBaseUri);
            // The credentials go to the client as read from configuration; the provider itself
            // neither keeps nor checks them.
            this.adminClient = new SelbeLixBillingAdminClient(baseUri, BillingRpConfiguration.BillingMainRpEndpointUsername, BillingRpConfiguration.BillingMainRpEndpointPassword);
        }

        /// <summary>
        /// Returns all settings sections together as one group.
        /// </summary>
        public async Task<AdminSettingsGroup> GetSettingsGroupsAsync()
        {
            return await adminClient.GetAdminSettingsGroup();
        }

        public async Task UpdateProductFeaturesSettings(ProductFeaturesSettings productFeaturesSettings)
        {
            await adminClient.UpdateProductFeaturesSettings(productFeaturesSettings);
        }

        public async Task UpdateInvoicePdfSettings(InvoicePdfSettings invoicePdfSettings)
        {
            await adminClient.UpdateInvoicePdfSettings(invoicePdfSettings);
        }

        public async Task UpdateCspSettings(CspSettings cspSettings)
        {
            await adminClient.UpdateCspSettings(cspSettings);
        }

        public async Task UpdateEmailNotificationSettings(NotificationsSettings emailNotificationSettings)
        {
            // The public name says email notifications, but the whole notifications settings
            // object is handed to the client's notifications update.
            await adminClient.UpdateNotificationsSettings(emailNotificationSettings);
        }

        public async Task UpdateStripeSettings(StripeSettings stripeSettings)
        {
            await adminClient.UpdateStripeSettings(stripeSettings);
        }

        public async Task UpdateAzureStackUsageCollectorSettings(AzureStackUsageCollectorSettings azureStackUsageCollectorSettings)
        {
            await adminClient.UpdateAzureStackUsageCollectorSettings(azureStackUsageCollectorSettings);
        }

        public async Task UpdateDomainUserSettings(DomainUserSettings domainUserSettings)
        {
            await adminClient.UpdateDomainUserSettings(domainUserSettings);
        }

        public async Task UpdateMiscSettings(MiscSettings miscSettings)
        {
            await adminClient.UpdateMiscSettings(miscSettings);
        }
    }
}
