using System.Linq;
using System.Web.Mvc;
using SelbeLix.WAP.Billing.Common.Settings;
using Microsoft.WindowsAzure.Server.Management;

namespace SelbeLix.WAP.Billing.TenantExtension.Controllers
{
    /// <summary>
    /// MVC controller for the tenant portal's billing pages.
    /// </summary>
    public sealed class SelbeLixBillingTenantController : Controller
    {
        /// <summary>
        /// The signed-in user's first subscription that carries the billing service, or null when
        /// there is no signed-in user or no such subscription.
        /// </summary>
        public static Subscription GetFirstSubscriptionForSelbeLixBillingSynchronously()
        {
            string userId = System.Web.HttpContext.Current.User.Identity.Name;
            if (string.IsNullOrEmpty(userId))
            {
                return null;
            }

            var subscriptions = ClientFactory.TenantApiClient.ListSubscriptionsAsync(userId).Result;
            return subscriptions.FirstOrDefault(sub => sub.Services != null && sub.Services.Any(s => s.Type == Constants.RegisteredServiceName));
        }
    }
}
