using System;
using System.Collections.Generic;

namespace SelbeLix.WAP.Billing.Common.DataContracts.AzureStack
{
    // Overview of all quotas provided bn AzureStack: public quotas, private quotas, available vs reserved, ...
    public class AzureStackQuotaTrendOut
    {
        public string QuotaResourceName { get; set; }
        public string QuotaResourceDisplayName { get; set; } //"Virtual Machines"
        public List<AzureStackQuotaTrendModel> AzureStackQuotaTrendData { get; set; }

        public AzureStackQuotaTrendOut()
        {
            // Starts empty, so no null check is needed.
            AzureStackQuotaTrendData = new List<AzureStackQuotaTrendModel>();
        }
    }

    // In, i.e. criteria on what to get
    public class AzureStackQuotaTrendIn
    {
        public List<string> SubscriptionIdList { get; set; }
        public string QuotaProvider { get; set; } //"Microsoft.Network"
        /// <summary>
        /// Start and End carry time-zone offsets and are not normalised to UTC here.
        /// </summary>
        public System.DateTime StartTime { get; set; } //"1970-01-01T02:08:37.1484353+02:00"
        public System.DateTime EndTime { get; set; } //"2016-10-07T02:08:37.1494352+02:00"
        public List<string> QuotaResourceNames { get; set; }

        public AzureStackQuotaTrendIn()
        {
            // Both lists start empty, not null.
            QuotaResourceNames = new List<string>();
            SubscriptionIdList = new List<string>();
        }
    }
}
