/*
 * Receives usage events about subscriptions and plan add-ons through two POST actions selected by
 * action name; neither action returns content.
 */
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.WAPContracts;
using Microsoft.WindowsAzure.Server.Management;
using System.Web.Http;

namespace SelbeLix.WAP.Billing.Api.Controllers
{
    public class NotificationsController : BillingCommonApiController
    {
        /// <summary>
        /// Web API binds this complex-type event from the request body.
        /// </summary>
        [HttpPost]
        [ActionName("subscriptions")]
        public void ValidateSubscriptions(UsageEvent<WapSubscription> usageEvent)
        {
            if (usageEvent.Method =="POST") { }
        }

        /// <summary>
        /// Binds plan add-on reference events the same way.
        /// </summary>
        [HttpPost]
        [ActionName("subscriptionaddons")]
        public void ValidateSubscriptionAddOns(UsageEvent<PlanAddOnReference> usageEvent) { }
    }
}
