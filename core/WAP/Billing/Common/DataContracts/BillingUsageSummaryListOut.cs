/*
 * Bundles usage summaries for display: user summaries grouped under string keys, own and co-admin
 * subscription summaries, the currency symbols in use, and flags for the overview tile, tax and
 * download buttons.
 */
using SelbeLix.WAP.Billing.Common.Contracts;
using System;
using System.Collections.Generic;

namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    public class BillingUsageSummaryListOut
    {
        public Dictionary<string, List<BillingUserUsageSummary>> Users { get; set; }

        public List<BillingSubscriptionUsageSummary> Subscriptions { get; set; }

        public List<BillingSubscriptionUsageSummary> CoAdminSubscriptions { get; set; }

        public List<String> CurrencySymbols { get; set; }

        public bool ShouldDisableDownloadUsageButtons { get; set; }
        public bool IsUserCreditsFeatureEnabled { get; set; }

        public bool ShowRemainingDaysInOverviewTile { get; set; }
        public bool ShowOverviewTileText { get; set; }
        public string TenantOverviewTileText { get; set; }
        public bool ShowEstimatedTotalBillInOverviewTab { get; set; }

        public bool HideTaxInUI { get; set; }

        /// <summary>
        /// Creates every collection empty so callers can add to them without null checks, and turns
        /// ShouldDisableDownloadUsageButtons on; every other flag starts false and
        /// TenantOverviewTileText starts null.
        /// </summary>
        public BillingUsageSummaryListOut()
        {
            this.Users = new Dictionary<string, List<BillingUserUsageSummary>>();
            this.Subscriptions = new List<BillingSubscriptionUsageSummary>();
            this.CoAdminSubscriptions = new List<BillingSubscriptionUsageSummary>();
            this.CurrencySymbols = new List<String>();
            this.ShouldDisableDownloadUsageButtons = true;
        } 
    }
}
