/*
 * Web API controller that serves one subscription's tenant notifications and notification rules
 * over routes scoped by subscription GUID and location, passing every call to the provider given
 * at construction. The list actions read the caller's principal-name header and pass it on with
 * the other subscription ids taken from the request body. Rule add and update copy that header
 * into the rule when it holds a credit-balance parameter. Each action answers 200 OK once its
 * provider call completes, and provider exceptions propagate.
 */
#pragma warning disable 1591
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using SelbeLix.AzureStack.Billing.RP.Web.Providers;
using SelbeLix.WAP.Billing.Common.Alerts;

namespace SelbeLix.AzureStack.Billing.RP.Web.ApiControllers.Admin
{

    /// <summary>
    /// Used to list the notifications that are current
    /// </summary>
    public class TenantNotificationsController : ApiController
    {
        /// <summary>
        /// Set once by the constructor. Every action calls through it, so the controller keeps no
        /// state of its own.
        /// </summary>
        private readonly TenantNotificationsProvider tenantNotificationsProvider;
        internal TenantNotificationsController(TenantNotificationsProvider notificationsProvider)
        {
            tenantNotificationsProvider = notificationsProvider;
        }


        /// <summary>
        /// The `guid` constraint means a non-GUID subscription segment does not match this route.
        /// The id still binds as a string.
        /// </summary>
        [HttpPost]
        [Route("~/subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing/locations/{location}/tenantNotifications")]
        public async Task<HttpResponseMessage> ListNotificationsAsync(string subscriptionId, List<string> subscriptionIds)
        {
            // `GetValues` throws when the header is absent. When the header repeats, only its
            // first value is used as the owner.
            var subscriptionOwner = Request.Headers.GetValues("x-ms-client-principal-name").FirstOrDefault();
            // `subscriptionIds` is a complex type, so Web API binds it from the request body,
            // letting one call list notifications for several subscriptions.
            var notifications =
                await tenantNotificationsProvider.ListNotificationsForSubscriptionsAsync(subscriptionId, subscriptionOwner, subscriptionIds).ConfigureAwait(false);
            return Request.CreateResponse(HttpStatusCode.OK, notifications);
        }


        //DELETE:
        [HttpDelete]
        [Route("~/subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing/locations/{location}/tenantNotifications/{id}")]
        public async Task<HttpResponseMessage> DeleteNotificationAsync(string subscriptionId, long id)
        {
            // The id comes from the last route segment and must parse as a long, or the route does
            // not bind.
            await tenantNotificationsProvider.DeleteNotificationAsync(subscriptionId, id);
            return Request.CreateResponse(HttpStatusCode.OK);
        }
        [HttpGet]
        [Route("~/subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing/locations/{location}/tenantNotifications/{id}/dismissNotification")]
        public async Task<HttpResponseMessage> DismissNotificationAsync(string subscriptionId, long id)
        {
            // A GET request that dismisses one notification, chosen by subscription and id.
            await tenantNotificationsProvider.DismissNotificationAsync(subscriptionId, id);
            return Request.CreateResponse(HttpStatusCode.OK);
        }
        [HttpGet]
        [Route("~/subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing/locations/{location}/tenantNotifications/clearAllNotifications")]
        public async Task<HttpResponseMessage> ClearAllNotificationsAsync(string subscriptionId)
        {
            // A GET request that clears every notification for the given subscription in one
            // provider call.
            await tenantNotificationsProvider.ClearAllNotificationsAsync(subscriptionId);
            return Request.CreateResponse(HttpStatusCode.OK);
        }

        [HttpPost]
        [Route("~/subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing/locations/{location}/tenantNotificationRules")]
        public async Task<HttpResponseMessage> ListNotificationRulesAync(string subscriptionId, List<string> subscriptionIds)
        {
            // The owner is read the same way as for notifications: the first header value, or an
            // exception if the header is missing.
            var subscriptionOwner = Request.Headers.GetValues("x-ms-client-principal-name").FirstOrDefault();
            var notificationRules =await tenantNotificationsProvider.ListNotificationRulesForSubscriptionsAsync(subscriptionId, subscriptionOwner, subscriptionIds).ConfigureAwait(false);
            return Request.CreateResponse(HttpStatusCode.OK,notificationRules);
        }
        //Put:
        [HttpPut]
        [Route("~/subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing/locations/{location}/tenantNotificationRules")]
        public async Task<HttpResponseMessage> AddNotificationRuleAsync(string subscriptionId, NotificationRuleIn input)
        {
            // Needs `input` and its `RuleParams` to be non-null. For example, a rule whose params
            // include `CreditBalanceGreaterThan` gets the caller's principal name as `UserId`. Any
            // other rule keeps the `UserId` sent in the body.
            if (input.RuleParams.ContainsKey("CreditBalanceGreaterThan"))
            {
                input.UserId = Request.Headers.GetValues("x-ms-client-principal-name").FirstOrDefault();
            }
            await tenantNotificationsProvider.AddNotificationRuleAsync(subscriptionId, input).ConfigureAwait(false);
            return Request.CreateResponse(HttpStatusCode.OK);
        }

        //Put:
        [HttpPut]
        [Route("~/subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing/locations/{location}/tenantNotificationRules/update")]
        public async Task<HttpResponseMessage> UpdateNotificationRuleAsync(string subscriptionId, NotificationRuleIn input)
        {
            // Applies the same `CreditBalanceGreaterThan` check as add, so an updated
            // credit-balance rule is re-bound to the current caller.
            if (input.RuleParams.ContainsKey("CreditBalanceGreaterThan"))
            {
                input.UserId = Request.Headers.GetValues("x-ms-client-principal-name").FirstOrDefault();
            }
            await tenantNotificationsProvider.UpdateNotificationRuleAsync(subscriptionId, input).ConfigureAwait(false);
            return Request.CreateResponse(HttpStatusCode.OK);
        }
        //DELETE:
        [HttpDelete]
        [Route("~/subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing/locations/{location}/tenantNotificationRules/{id}")]
        public async Task<HttpResponseMessage> DeleteNotificationRuleAsync(string subscriptionId, long id)
        {
            // Deletes one rule by id. Notifications are removed through the separate
            // `tenantNotifications` route.
            await tenantNotificationsProvider.DeleteNotificationRuleAsync(subscriptionId, id);
            return Request.CreateResponse(HttpStatusCode.OK);
        }
        [HttpGet]
        [Route("~/subscriptions/{subscriptionId:guid}/providers/SelbeLix.Billing/locations/{location}/tenantNotificationRules/clearAllAlertRules")]
        public async Task<HttpResponseMessage> ClearAllAlertRulesAsync(string subscriptionId)
        {
            // A GET request that removes all alert rules for the subscription in one provider
            // call.
            await tenantNotificationsProvider.ClearAllAlertRulesAsync(subscriptionId);
            return Request.CreateResponse(HttpStatusCode.OK);
        }

    }
}
