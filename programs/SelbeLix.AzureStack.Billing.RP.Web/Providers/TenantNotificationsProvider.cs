namespace SelbeLix.AzureStack.Billing.RP.Web.Providers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    using SelbeLix.AzureStack.Billing.Extension.DataModels;
    using SelbeLix.AzureStack.Billing.RP.Web.Common;
    using SelbeLix.WAP.Billing.ApiClient;
    using SelbeLix.WAP.Billing.Common.Alerts;


    /// <summary>
    /// Provider methods for Notifications REST APIs
    /// </summary>
    internal class TenantNotificationsProvider
    {
        /// <summary>
        /// private variable to hold Billing Tenant client reference
        /// </summary>
        private readonly SelbeLixBillingTenantClient tenantClient;

        /// <summary>
        /// Default constructor for Provider class
        /// </summary>
        internal TenantNotificationsProvider()
        {
            Uri baseUri = new Uri(BillingRpConfiguration.BillingMainRpEndpointBaseUri);
            // The user is taken from the x-ms-client-principal-name header of the current request,
            // so construction outside an HTTP request fails because HttpContext.Current is null; a
            // missing header yields a null user and only the first header value counts.
            string onBehalfOfUserId = System.Web.HttpContext.Current.Request.Headers.GetValues("x-ms-client-principal-name")?.FirstOrDefault();
            // Every notification call below goes through this client and so acts on behalf of that
            // header user.
            tenantClient = new SelbeLixBillingTenantClient(baseUri, BillingRpConfiguration.BillingMainRpEndpointUsername, BillingRpConfiguration.BillingMainRpEndpointPassword, onBehalfOfUserId);
        }

        /// <summary>
        /// Method to List all Notifications for all Subscriptions Async
        /// </summary>
        /// <returns>List NotificationEventModel</returns>
        public async Task<List<NotificationEventModel>> ListNotificationsForSubscriptionsAsync(string subscriptionId, string userId, List<string> subscriptionIds)
        {
            // The explicit userId is sent alongside the on-behalf-of user; the result is converted
            // by Helper into view models before returning.
            var notificationRules = await tenantClient.ListNotificationsForSubscriptionsAsync(subscriptionId, userId, subscriptionIds);
            return Helper.GetNotificationEventModelList(notificationRules);
        }

        /// <summary>
        /// Method to Delete Notification of specific Subscription Event Async
        /// </summary>
        /// <param name="subscriptionId">Subscription Id</param>
        /// <param name="id">Alert Event Id</param>
        public async Task DeleteNotificationAsync(string subscriptionId, long id)
        {
            // The id identifies one alert event within the given subscription; whether an unknown
            // id fails is up to the billing service.
            await tenantClient.DeleteNotificationAsync(subscriptionId, id);
        }

        /// <summary>
        /// Method to Dismiss Notification Async
        /// </summary>
        /// <param name="subscriptionId">Subscription Id</param>
        /// <param name="id">Alert Event Id</param>
        public async Task DismissNotificationAsync(string subscriptionId, long id)
        {
            // Dismiss and delete are separate calls to the billing service, so callers must pick
            // the one matching the intended effect.
            await tenantClient.DismissNotificationAsync(subscriptionId, id);
        }

        /// <summary>
        /// Method to Clear All Notifications Async
        /// </summary>
        /// <param name="subscriptionId">Subscription Id</param>
        public async Task ClearAllNotificationsAsync(string subscriptionId)
        {
            // Clears every notification of the subscription in one call; the ids of removed events
            // are not returned.
            await tenantClient.ClearAllNotificationsAsync(subscriptionId);
        }

        /// <summary>
        /// Method to List all Notification Rules for all Subscriptions Async
        /// </summary>
        /// <returns>List NotificationRuleOutModel</returns>
        public async Task<List<NotificationRuleOutModel>> ListNotificationRulesForSubscriptionsAsync(string subscriptionId, string userId, List<string> subscriptionIds)
        {
            // The rules are mapped through Helper so callers receive NotificationRuleOutModel
            // rather than the client's contract type.
            var notificationRules = await tenantClient.ListNotificationRulesForSubscriptionsAsync(subscriptionId, userId, subscriptionIds);
            return Helper.GetNotificationRuleOutModel(notificationRules);
        }

        /// <summary>
        /// Method to Add Notification Rule for specific Subscription Async
        /// </summary>
        /// <param name="subscriptionId">Subscription Id</param>
        /// <param name="input">NotificationRuleIn</param>
        public async Task AddNotificationRuleAsync(string subscriptionId, NotificationRuleIn input)
        {
            // The rule input is forwarded unchanged; validation of its fields is left to the
            // billing service.
            await tenantClient.AddNotificationRuleAsync(subscriptionId, input);
        }

        /// <summary>
        /// Method to Update Notification Rule for specific Subscription Async
        /// </summary>
        /// <param name="subscriptionId">Subscription Id</param>
        /// <param name="input">NotificationRuleIn</param>
        public async Task UpdateNotificationRuleAsync(string subscriptionId, NotificationRuleIn input)
        {
            await tenantClient.UpdateNotificationRuleAsync(subscriptionId, input);
        }

        /// <summary>
        /// Method to Delete Notification Rule of specific Subscription Async
        /// </summary>
        /// <param name="subscriptionId">Subscription Id</param>
        /// <param name="id">Notification Rule Id</param>
        public async Task DeleteNotificationRuleAsync(string subscriptionId, long id)
        {
            await tenantClient.DeleteNotificationRuleAsync(subscriptionId, id);
        }

        /// <summary>
        /// Method to Clear All Alert Rules
        /// </summary>
        /// <param name="subscriptionId">Subscription Id</param>
        public async Task ClearAllAlertRulesAsync(string subscriptionId)
        {
            // Removes all alert rules of the subscription in a single call; nothing here asks for
            // confirmation or reports how many were removed.
            await tenantClient.ClearAllAlertRulesAsync(subscriptionId);
        }

    }
}
