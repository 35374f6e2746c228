#region References

using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Microsoft.Azure.ResourceProvider.Contracts;
using Microsoft.AzureStack.ResourceProvider.Contracts.Subscriptions;
using SelbeLix.AzureStack.Billing.RP.Web;
using SelbeLix.AzureStack.Billing.RP.Web.Common;
using WapBillingModel = SelbeLix.WAP.Billing.Common.DataContracts;
using WapBillingApiClient = SelbeLix.WAP.Billing.ApiClient;
using SelbeLix.AzureStack.Billing.RP.Contracts;

#endregion

namespace SelbeLix.AzureStack.Billing.RP.Web.Repositories
{
    /// <summary>
    ///     Defines the subscription repository for the azure stack billing resource provider.
    /// </summary>
    public class SubscriptionRepository
    {
        #region Private Members

        /// <summary>
        ///     The REST API for the billing resource provider.
        /// </summary>
        private readonly WapBillingApiClient.SelbeLixBillingAdminClient adminClient;

        /// <summary>
        ///     Encapsulates the WAP/Azure Stack REST API for Azure Stack Billing.
        /// </summary>
        private readonly SelbeLix.AzureStack.Billing.RP.Common.WapSubscriptionSyncer wapSyncer;
        
        #endregion

        #region Constructors

        /// <summary>
        ///     Creates a new repository backed by the billing admin client.
        /// </summary>
        public SubscriptionRepository()
        {
            // Throws if the configured base URI is not a valid absolute URI.
            var billingRpBaseUri = new Uri(BillingRpConfiguration.BillingMainRpEndpointBaseUri);
            // The repository authenticates to the billing back end with a configured user name and
            // password.
            this.adminClient = new WapBillingApiClient.SelbeLixBillingAdminClient (billingRpBaseUri, BillingRpConfiguration.BillingMainRpEndpointUsername, BillingRpConfiguration.BillingMainRpEndpointPassword);

            // The syncer shares this repository's admin client.
            this.wapSyncer = new SelbeLix.AzureStack.Billing.RP.Common.WapSubscriptionSyncer(this.adminClient);
        }

        #endregion

        #region Operations

        /// <summary>
        /// Reports success without creating or updating anything.
        /// </summary>
        public async Task<bool> CreateOrUpdateAdminSubscriptionAsync(string subscriptionId,
            SubscriptionNotificationDefinition subscription,
            SubscriptionNotificationPropertiesDefinition notificationProperties)
        {
            // The awaited task is already complete and true, so no work is done here.
            await Task.FromResult(true);
            return true;
        }

        /// <summary>
        ///     Creates or updates a subscription.
        /// </summary>
        /// <param name="subscriptionId">
        ///     The subscription Id.
        /// </param>
        /// <param name="subscription">
        ///     The subscription.
        /// </param>
        /// <returns>
        ///     A task encapsulating the work.
        /// </returns>
        public async Task<bool> CreateOrUpdateSubscriptionAsync(string subscriptionId, string userId, SubscriptionNotificationDefinition subscription, List<BillingQuotaResource> notificationProperties)
        {
            // The syncer is awaited, so any error it throws reaches the caller; true is returned
            // only after it completes.
            await this.wapSyncer.CreateOrUpdateWapSubscription(subscriptionId, userId, subscription, notificationProperties);
            
            return await Task.FromResult(true);
        }



        /// <summary>
        ///     Updates a subscriptions state.
        /// </summary>
        /// <param name="subscriptionId">
        ///     The subscription Id.
        /// </param>
        /// <param name="subscriptionState">
        ///     The subscription state.
        /// </param>
        /// <returns>
        ///     A task which returns true.
        /// </returns>
        public async Task<bool> UpdateSubscriptionStateAsync(string subscriptionId, ResourceProviderSubscriptionState subscriptionState)
        {
            // Always returns true without changing the subscription state.
            return await Task.FromResult(true);
        }

        /// <summary>
        /// Always returns true and leaves the admin subscription unchanged.
        /// </summary>
        public async Task<bool> DeleteAdminSubscriptionAsync(string subscriptionId, ResourceProviderSubscriptionState subscriptionState)
        {
            return await Task.FromResult(true);
        }

        /// <summary>
        ///     Deletes a subscription.
        /// </summary>
        /// <param name="subscriptionId">
        ///     The subscription Id.
        /// </param>
        /// <param name="subscriptionState">
        ///     The subscription state.
        /// </param>
        /// <returns>
        ///     A task which returns true.
        /// </returns>
        public async Task<bool> DeleteSubscriptionAsync(string subscriptionId, ResourceProviderSubscriptionState subscriptionState)
        {
            // Only the subscription id is passed on; subscriptionState is not used.
            await this.wapSyncer.DeleteSubscription(subscriptionId);

            return await Task.FromResult(true);
        }

        /// <summary>
        ///     Lists all subscriptions.
        /// </summary>
        /// <returns>
        ///     A task that returns a list of subscription notifications.
        /// </returns>
        public async Task<List<SubscriptionNotificationDefinition>> ListSubscriptionsAsync()
        {
            // Always an empty list.
            return await Task.FromResult(new List<SubscriptionNotificationDefinition>());
        }

        /// <summary>
        ///     Gets a subscription.
        /// </summary>
        /// <param name="subscriptionId">
        ///     The subscription Id.
        /// </param>
        /// <returns>
        ///     A task that returns a subscription notication.
        /// </returns>
        public async Task<SubscriptionNotificationDefinition> GetSubscriptionAsync(string subscriptionId)
        {
            // Returns a new, empty definition for any id.
            return await Task.FromResult(new SubscriptionNotificationDefinition());
        }
        #endregion
    }
}
