/*
 * Exposes a static AddSubscriptionPromotions method that takes a repository and a month but
 * returns at once, reading and changing nothing.
 */
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Agent;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Persistence.Sql;
using SelbeLix.WAP.Billing.Persistence.Sql.Data;

using System;

namespace SelbeLix.WAP.Billing.UsageAggregator.Processors
{
    class SubscriptionPromotionsHelper
    {
        public static void AddSubscriptionPromotions(ISelbeLixBillingRepository db, DateTime month)
        {
            return;
        }
    }
}
