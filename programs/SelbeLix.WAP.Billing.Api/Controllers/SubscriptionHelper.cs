/*
 * Narrows subscription ids to those found by a data source, either the billing context or the
 * subscriptions service, or lists the ids of subscriptions whose admin is a given user. Each
 * overload returns null rather than an empty list when its input is null or empty, so callers must
 * test for null.
 */
using SelbeLix.WAP.Billing.Persistence.Sql;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Common;
using System.Data.SqlClient;
using System.Data.Entity.Core.Objects;
using System.Data;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.Billing.Common.Contracts;

namespace SelbeLix.WAP.Billing.Api.Controllers
{
    public class SubscriptionHelper
    {
        public static List<string> GetValidSubscriptionIdsForLoggedInUser(BillingDbContext db, List<string> subscriptionIds)
        {
            // Ids that are not found are dropped; for example, input [a, b, x] with only a and b
            // stored yields a and b.
            return !subscriptionIds.IsNullOrEmpty() ? db.GetSubscriptions(c => subscriptionIds.Contains(c.SubscriptionId)).Select(i => i.SubscriptionId).ToList() : null;
        }

        public static List<string> GetValidSubscriptionIdsForLoggedInUser(SelbeLix.Billing.WAP.Services.Contracts.ISubscriptionsService subscriptionService, List<string> subscriptionIds)
        {
            return !subscriptionIds.IsNullOrEmpty() ? subscriptionService.GetSubscriptions(c => subscriptionIds.Contains(c.SubscriptionId)).Select(i => i.SubscriptionId).ToList() : null;
        }

        public static List<string> GetValidSubscriptionIdsForLoggedInUser(SelbeLix.Billing.WAP.Services.Contracts.ISubscriptionsService subscriptionService, string userId)
        {
            // Matches subscriptions whose AdminId equals userId, so a user with no subscriptions
            // yields an empty list rather than null.
            return !userId.IsNullOrEmpty() ? subscriptionService.GetSubscriptions(c => c.AdminId == userId).Select(i => i.SubscriptionId).ToList() : null;
        }
    }
}
