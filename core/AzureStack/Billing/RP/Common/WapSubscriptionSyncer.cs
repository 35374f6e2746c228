namespace SelbeLix.AzureStack.Billing.RP.Common
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Threading.Tasks;
    using SelbeLix.AzureStack.Billing.RP.Contracts;
    using SelbeLix.WAP.Billing.ApiClient;
    using SelbeLix.WAP.Billing.Common.Contracts;
    using SelbeLix.WAP.Billing.Common.DataContracts;
    using Microsoft.Azure.ResourceProvider.Contracts;

    /// <summary>
    /// Class used to sync subscription via WAP Admin API
    /// </summary>
    internal class WapSubscriptionSyncer
    {
        private readonly SelbeLixBillingAdminClient adminClient;

        /// <summary>
        /// Initializes a new instance of the <see cref="WapSubscriptionSyncer"/> class.
        /// </summary>
        /// <param name="adminClient">client used to call WAP Admin API</param>
        public WapSubscriptionSyncer(SelbeLixBillingAdminClient adminClient)
        {
            this.adminClient = adminClient;
        }

        /// <summary>
        /// Method to create or update WAP subscription (as it exists on the RP)
        /// </summary>
        /// <param name="subscriptionId">subscriptionID that will be used</param>
        /// <param name="userId">ARM userID that created or updated the subscription</param>
        /// <param name="subscription">ARM subscription object</param>
        /// <param name="notificationProperties">notification properties with quota and provisioning state list</param>
        /// <returns>a task for this operation</returns>
        public async Task CreateOrUpdateWapSubscription(string subscriptionId, string userId, SubscriptionNotificationDefinition subscription, List<BillingQuotaResource> notificationProperties)
        {
            // Quota settings are resolved before anything is sent, so a lookup failure ends the
            // call with no subscription change. That failure is not written to the event log here.
            List<QuotaSetting> wapQuotaSettings = await WapQuotaHelper.GetWapQuotaSettingsAsync(subscriptionId, notificationProperties, this.adminClient);
            // The ID is lowercased with the invariant culture, so the same subscription always
            // maps to one billing record whatever casing ARM sends. The delete path passes its ID
            // unchanged.
            var wapSubscriptionId = subscriptionId.ToLowerInvariant();
            var sub = new WapSubscription
            {
                SubscriptionId = wapSubscriptionId,
                SubscriptionName = "Azure Stack",
                AdminId = userId,
                QuotaSettings = wapQuotaSettings,
            };
            try
            {
                // An add failure is logged and rethrown, so the update below runs only after a
                // successful add.
                await this.adminClient.AddSubscriptionAsync(sub);
            }
            catch (Exception ex)
            {
                var errorMessage = string.Format("Exception while requesting WAP RP to create subscription: {0}.\nException:\n{1}", wapSubscriptionId, ex);
                // Each entry goes to the Application log and carries the full exception text,
                // including the stack trace.
                EventLog.WriteEntry("Application", errorMessage);
                throw;
            }

            try
            {
                // The update sends the same object as the add, so the stored quota settings match
                // the ones computed above.
                await this.adminClient.UpdateSubscriptionAsync(sub);
            }
            catch (Exception ex)
            {
                var errorMessage = string.Format("Exception while requesting WAP RP to update subscription: {0}.\nException:\n{1}", wapSubscriptionId, ex);
                EventLog.WriteEntry("Application", errorMessage);
                throw;
            }
        }

        /// <summary>
        /// Method to delete or unregister WAP subscription (as it exists on the RP)
        /// </summary>
        /// <param name="subscriptionId">subscription ID to be unregistered/deleted</param>
        /// <returns>a task for this operation</returns>
        public async Task DeleteSubscription(string subscriptionId)
        {
            // Failures are logged and rethrown, so the caller still sees the original exception.
            try
            {
                await this.adminClient.DeleteSubscriptionAsync(subscriptionId);
            }
            catch (Exception ex)
            {
                string msg = string.Format("Unable to Un-register subscription with Id {0}.\nException:\n{1}", subscriptionId, ex);
                EventLog.WriteEntry("Application", msg);
                throw;
            }
        }
    }
}
