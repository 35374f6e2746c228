/*
 * Forwards notification-outbox and notification-rule operations to an admin client for the billing
 * main RP endpoint. The client is built once per provider from the base URI, username and password
 * in BillingRpConfiguration. The two list calls turn the client's results into view models through
 * Helper. The other calls just await the client and return nothing. No call catches anything, so
 * client exceptions reach the caller.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using SelbeLix.AzureStack.Billing.Extension.DataModels;
using SelbeLix.AzureStack.Billing.RP.Web.Common;
using SelbeLix.WAP.Billing.Common.Alerts;
using SelbeLix.WAP.Billing.ApiClient;
using System;

namespace SelbeLix.AzureStack.Billing.RP.Web.Providers
{
    internal class AdminNotificationsProvider
    {
        private readonly SelbeLixBillingAdminClient adminClient;

        internal AdminNotificationsProvider()
        {
            // The Uri constructor throws if the configured base URI is null or not a valid
            // absolute URI, so the provider cannot be constructed in that case.
            var baseUri = new Uri(BillingRpConfiguration.BillingMainRpEndpointBaseUri);
            adminClient = new SelbeLixBillingAdminClient(baseUri,
                BillingRpConfiguration.BillingMainRpEndpointUsername,
                BillingRpConfiguration.BillingMainRpEndpointPassword);
        }

        public async Task<List<NotificationEventModel>> ListNotificationsAsync()
        {
            var notifications = await adminClient.ListNotificationsOutboxAsync();
            // Helper sets each model's IsDismissed to the opposite of the event's own flag.
            return Helper.GetNotificationEventModelList(notifications);
        }

        public async Task DeleteNotificationAsync(long id)
        {
            await adminClient.DeleteNotificationAsync(id);
        }

        public async Task DismissNotificationAsync(long id)
        {
            await adminClient.DismissNotificationAsync(id);
        }

        public async Task ClearAllNotificationsAsync()
        {
            await adminClient.ClearAllNotificationsAsync();
        }

        public async Task<List<NotificationRuleOutModel>> ListNotificationRulesAync()
        {
            var notificationRules = await adminClient.ListNotificationRulesAync();
            return Helper.GetNotificationRuleOutModel(notificationRules);
        }

        public async Task AddNotificationRuleAsync(NotificationRuleIn input)
        {
            await adminClient.AddNotificationRuleAsync(input);
        }

        public async Task UpdateNotificationRuleAsync(NotificationRuleIn input)
        {
            await adminClient.UpdateNotificationRuleAsync(input);
        }

        public async Task DeleteNotificationRuleAsync(long id)
        {
             // The long id is narrowed to int for the client; in the default unchecked context
             // 2147483648 wraps to -2147483648.
             await adminClient.DeleteNotificationRuleAsync((int)id);
        }

        public async Task ClearAllAlertRulesAsync()
        {
            await adminClient.ClearAllAlertRulesAsync();
        }
    }
}
