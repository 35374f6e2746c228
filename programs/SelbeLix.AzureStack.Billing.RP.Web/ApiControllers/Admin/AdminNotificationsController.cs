using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using SelbeLix.AzureStack.Billing.Extension.DataModels;
using SelbeLix.AzureStack.Billing.RP.Web.Providers;
using SelbeLix.WAP.Billing.Common.Alerts;

namespace SelbeLix.AzureStack.Billing.RP.Web.ApiControllers.Admin
{
    /// <summary>
    /// Every action takes subscriptionId and location from the route but never reads them. They
    /// only have to match the template, and a subscriptionId that is not a GUID makes the route
    /// fail to match at all.
    /// </summary>
    public class AdminNotificationsController : ApiController
    {
        private readonly AdminNotificationsProvider adminNotificationsProvider;


        /// <summary>
        /// This constructor is internal, so the framework's default activator, which needs a public
        /// parameterless constructor, cannot build this controller. It has to be created by code
        /// that can reach this constructor.
        /// </summary>
        internal AdminNotificationsController(AdminNotificationsProvider notificationsProvider)
        {

            adminNotificationsProvider = notificationsProvider;
        }


        /// <summary>
        /// The function to list the notifications.
        /// </summary>
        /// <param name="subscriptionId">The subscription id.</param>
        /// <param name="location">The location.</param>
        ///  <returns>The list notifications.</returns>
       [HttpGet]
        [Route(
            "subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing.Admin/locations/{location}/adminNotifications")]
        public async Task<HttpResponseMessage> ListNotificationsAsync(string subscriptionId, string location)
        {
            // ConfigureAwait(false) is enough here because the continuation only builds the
            // response from the controller's own Request.
            List<NotificationEventModel> value = await adminNotificationsProvider.ListNotificationsAsync().ConfigureAwait(false);

            // An empty list from the provider is still answered with 200 and an empty array.
            return Request.CreateResponse(HttpStatusCode.OK, value);
        }


        /// <summary>
        /// API to delete notification.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="subscriptionId">The subscription id.</param>
        /// <param name="location">The location.</param>
        /// <returns>The Http Response Message</returns>
        [HttpDelete]
        [Route(
            "subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing.Admin/locations/{location}/adminNotifications/{id}")]
        public async Task<HttpResponseMessage> DeleteNotificationAsync(string subscriptionId, string location, long id)
        {
            // The id must bind as a long. Any exception from the provider propagates out of the
            // action, and no response is built here.
            await adminNotificationsProvider.DeleteNotificationAsync(id);
           return Request.CreateResponse(HttpStatusCode.OK);
        }

        /// <summary>
        /// API to dismiss a notification.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <param name="subscriptionId">The subscription id.</param>
        /// <param name="location">The location.</param>
        /// <returns>The Http Response Message</returns>
        [HttpGet]
        [Route(
            "subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing.Admin/locations/{location}/adminNotifications/{id}/dismissNotification")]
        public async Task<HttpResponseMessage> DismissNotificationAsync(string subscriptionId, string location, long id)
        {
           // This route differs from the delete route by its extra dismissNotification segment, so
           // both can share the {id} prefix.
           await adminNotificationsProvider.DismissNotificationAsync(id);
           return Request.CreateResponse(HttpStatusCode.OK);
        }

        /// <summary>
        /// API to clear all notifications.
        /// </summary>
        /// <param name="subscriptionId">The subscription id.</param>
        /// <param name="location">The location.</param>
        /// <returns>The Http Response Message</returns>
        [HttpGet]
        [Route(
            "subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing.Admin/locations/{location}/adminNotifications/clearAllNotifications")]
        public async Task<HttpResponseMessage> ClearAllNotificationsAsync(string subscriptionId, string location)
        {
            // The clearAllNotifications literal sits where {id} would, but only GET is mapped to
            // it, while the {id} route takes DELETE, so the two do not compete for the same
            // request.
            await adminNotificationsProvider.ClearAllNotificationsAsync();
            return Request.CreateResponse(HttpStatusCode.OK);
        }

        /// <summary>
        /// The function to get the notification rules.
        /// </summary>
        /// <param name="subscriptionId">The subscription id.</param>
        /// <param name="location">The location.</param>
        /// <returns>The list of notification rules.</returns>
        [HttpGet]
        [Route(
            "subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing.Admin/locations/{location}/adminNotificationRules")]
        public async Task<HttpResponseMessage> ListNotificationRulesAync(string subscriptionId, string location)
        {
            // Rules are returned as the provider's out model rather than the NotificationRuleIn
            // input type.
            List<NotificationRuleOutModel> value = await adminNotificationsProvider.ListNotificationRulesAync().ConfigureAwait(false);

            return Request.CreateResponse(HttpStatusCode.OK, value);
        }

        /// <summary>
        /// Adds a notification rule.
        /// </summary>
        /// <param name="input">The notification rule input.</param>
        /// <param name="subscriptionId">The subscription id.</param>
        /// <param name="location">The location.</param>
        /// <returns>The Http Response Message</returns>
        [HttpPut]
        [Route(
            "subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing.Admin/locations/{location}/adminNotificationRules")]
        public async Task<HttpResponseMessage> AddNotificationRuleAsync(string subscriptionId, string location, NotificationRuleIn input)
        {
            // Add and update both use PUT. Only the trailing update segment tells them apart, so
            // renaming either path changes which action a client reaches.
            await adminNotificationsProvider.AddNotificationRuleAsync(input).ConfigureAwait(false);

            return Request.CreateResponse(HttpStatusCode.OK);
        }

        /// <summary>
        /// Updates the notification rule.
        /// </summary>
        /// <param name="input">The notification rule input.</param>
        /// <param name="subscriptionId">The subscription id.</param>
        /// <param name="location">The location.</param>
        /// <returns>Message of update.</returns>
        [HttpPut]
        [Route(
            "subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing.Admin/locations/{location}/adminNotificationRules/update")]
        public async Task<HttpResponseMessage> UpdateNotificationRuleAsync(string subscriptionId, string location, NotificationRuleIn input)
        {
            // The whole rule comes from the body; no rule id is taken from the route for an
            // update.
            await adminNotificationsProvider.UpdateNotificationRuleAsync(input).ConfigureAwait(false);

           return Request.CreateResponse(HttpStatusCode.OK);
        }

        /// <summary>
        /// Deletes the notification rule.
        /// </summary>
        /// <param name="id">Id of the alert rule.</param>
        /// <param name="subscriptionId">The subscription Id.</param>
        /// <param name="location">The location.</param>
        /// <returns>Message of deletion.</returns>
        [HttpDelete]
        [Route(
            "subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing.Admin/locations/{location}/adminNotificationRules/{id}")]
        public async Task<HttpResponseMessage> DeleteNotificationRuleAsync(string subscriptionId, string location, long id)
        {
            // The id must bind as a long. The update and clearAllAlertRules literals share this
            // position, but they use PUT and GET, while this route takes DELETE.
            await adminNotificationsProvider.DeleteNotificationRuleAsync(id);

            return Request.CreateResponse(HttpStatusCode.OK);
        }

        /// <summary>
        /// API to clear all alert rules.
        /// </summary>
        /// <param name="subscriptionId">The subscription id.</param>
        /// <param name="location">The location.</param>
        /// <returns>The Http Response Message</returns>
        [HttpGet]
        [Route(
            "subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing.Admin/locations/{location}/adminNotificationRules/clearAllAlertRules")]
        public async Task<HttpResponseMessage> ClearAllAlertRulesAsync(string subscriptionId, string location)
        {
            // This call clears every rule through the provider. The subscription and location in
            // the route do not narrow what is cleared here.
            await adminNotificationsProvider.ClearAllAlertRulesAsync();

            return Request.CreateResponse(HttpStatusCode.OK);
        }
    }
}
