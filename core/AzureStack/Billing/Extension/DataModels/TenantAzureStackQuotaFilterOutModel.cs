/*
 * Filter options offered to a tenant for Azure Stack quota views: subscription ids, billing cycle
 * periods and resource names grouped by provider, all created empty. Each billing period model
 * builds its own display label from its two dates and its current flag.
 */
using Microsoft.Portal.TypeMetadata;
using System.Collections.Generic;

namespace SelbeLix.AzureStack.Billing.Extension.DataModels
{
    [TypeMetadataModel(typeof(TenantAzureStackQuotaFilterOutModel),
    "BillingExtension.DataModels")]
    public sealed class TenantAzureStackQuotaFilterOutModel
    {
        public List<string> SubscriptionIds { get; set; }
        public List<BillingCyclePeriodModel> BillingCyclePeriods { get; set; }
        public Dictionary<string, List<string>> Resources { get; set; }

        public TenantAzureStackQuotaFilterOutModel()
        {
            SubscriptionIds = new List<string>();
            BillingCyclePeriods = new List<BillingCyclePeriodModel>();
            Resources = new Dictionary<string, List<string>>();
        }
    }

    [TypeMetadataModel(typeof(BillingCyclePeriodModel),
    "BillingExtension.DataModels")]
    public sealed class BillingCyclePeriodModel
    {
        public System.DateTime StartDate { get; set; }
        public System.DateTime EndDate { get; set; }
        public bool IsCurrent { get; set; }
        public string Label
        {
            get
            {
                // Short date text follows the current culture, so the same period can label
                // differently by locale; only a current period gets the trailing marker.
                string dates = StartDate.ToShortDateString() + " - " + EndDate.ToShortDateString();
                if (IsCurrent)
                {
                    dates = dates + " (Current)";
                }
                return dates;
            }
        }
    }
}
