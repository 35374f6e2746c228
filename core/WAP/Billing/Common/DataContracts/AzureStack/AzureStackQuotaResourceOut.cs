using System;
using SelbeLix.WAP.Billing.Common.Contracts.AzureStack;

namespace SelbeLix.WAP.Billing.Common.DataContracts.AzureStack
{
    /// <summary>
    /// Consumption of one Azure Stack quota resource of a subscription over a period, with its
    /// status against the warning and critical thresholds.
    /// </summary>
    public class AzureStackQuotaResourceOut
    {
        public string UserId { get; set; }
        public string SubscriptionId { get; set; }
        public string SubscriptionName { get; set; }
        public string QuotaResourceName { get; set; }
        public string QuotaResourceDisplayName { get; set; }
        public string QuotaProvider { get; set; }
        public decimal ConsumptionPercentage { get; set; }
        public decimal ConsumedQuota { get; set; }
        public decimal MaxQuota { get; set; }
        public string UnitDisplayName { get; set; }
        public AzureStackQuotaStatusEnum QuotaStatus { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }

        /// <summary>
        /// The percentage with two decimals, e.g. "12.50 %" (a CSV export column).
        /// </summary>
        public string ConsumptionPercentageString
        {
            get { return ConsumptionPercentage.ToString("0.00") + " %"; }
        }
    }

    /// <summary>
    /// One point of an Azure Stack quota consumption trend.
    /// </summary>
    public class AzureStackQuotaTrendModel
    {
        public DateTime DateTime { get; set; }
        public decimal MaxQuota { get; set; }
        public decimal ConsumedQuota { get; set; }
        public decimal ConsumptionPercentage { get; set; }
    }
}
