/*
 * Filters a caller's subscription ids down to those the subscription store actually returns,
 * through either a BillingDbContext or an ISubscriptionsService, or lists the ids of subscriptions
 * whose AdminId equals a given user id.
 */
using System.Collections.Generic;
using System.Linq;
using SelbeLix.Billing.WAP.Services.Contracts;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Persistence.Sql;

namespace SelbeLix.WAP.Billing.Api.Controllers
{
    public class SubscriptionHelper
    {
        public static List<string> GetValidSubscriptionIdsForLoggedInUser(BillingDbContext db, List<string> subscriptionIds)
        {
            // A null or empty request returns null rather than an empty list, so callers must
            // handle both outcomes.
            if (subscriptionIds.IsNullOrEmpty())
                return null;

            // Ids absent from the store drop out, so the result may be shorter than the input.
            return db.GetSubscriptions(s => subscriptionIds.Contains(s.SubscriptionId)).Select(i => i.SubscriptionId).ToList();
        }

        public static List<string> GetValidSubscriptionIdsForLoggedInUser(ISubscriptionsService subscriptionService, List<string> subscriptionIds)
        {
            if (subscriptionIds.IsNullOrEmpty())
                return null;

            return subscriptionService.GetSubscriptions(s => subscriptionIds.Contains(s.SubscriptionId)).Select(i => i.SubscriptionId).ToList();
        }

        public static List<string> GetValidSubscriptionIdsForLoggedInUser(ISubscriptionsService subscriptionService, string userId)
        {
            if (userId.IsNullOrEmpty())
                return null;

            // Matches by exact AdminId equality.
            return subscriptionService.GetSubscriptions(s => s.AdminId == userId).Select(i => i.SubscriptionId).ToList();
        }
    }
}
