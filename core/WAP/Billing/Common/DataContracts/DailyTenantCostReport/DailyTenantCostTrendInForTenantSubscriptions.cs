/*
 * Request shapes for daily cost trends: an admin-wide request with billing cycle, currency and
 * scope type; a tenant request that inherits it and adds a scope id; and a separate
 * subscription-list request that does not share that base.
 */
using System.Collections.Generic;
using SelbeLix.WAP.Billing.Common.Contracts;

namespace SelbeLix.WAP.Billing.Common.DataContracts.DailyTenantCostReport
{
    public class DailyTenantCostTrendInForAdmin
    {
        public BillingCyclePeriodInput BillingCycleIn { get; set; }
        public string ISOCurrencyCode { get; set; }
        public ScopeTypeEnum ScopeType { get; set; }
    }

    public class DailyTenantCostTrendInForTenant : DailyTenantCostTrendInForAdmin
    {
        public string ScopeId { get; set; }
    }

    public class DailyTenantCostTrendInForTenantSubscriptions
    {
        public BillingCyclePeriodInput BillingCycleIn { get; set; }
        public string ISOCurrencyCode { get; set; }
        public List<string> SubscriptionIdList { get; set; }

        /// <summary>
        /// Starts the list empty so that subscription ids can be added without a null check.
        /// </summary>
        public DailyTenantCostTrendInForTenantSubscriptions()
        {
            SubscriptionIdList = new List<string>();
        }
    }
}
