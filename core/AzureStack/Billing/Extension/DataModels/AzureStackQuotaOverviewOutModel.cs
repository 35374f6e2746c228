/*
 * Portal models for an Azure Stack quota overview: a user and subscription with a list of
 * per-resource quota rows, plus a summary counting rows by status. Each row keeps raw decimals and
 * derives display strings for status, percentage and usage on every read. The summary is
 * recomputed on every read of AzureStackCollectiveQuotaStatus and written into one dictionary that
 * the constructor creates and the getter reuses.
 */
using SelbeLix.WAP.Billing.Common.Contracts.AzureStack;
using Microsoft.Portal.TypeMetadata;
using System.Collections.Generic;
using System.Linq;

namespace SelbeLix.AzureStack.Billing.Extension.DataModels
{
    [TypeMetadataModel(typeof(AzureStackQuotaOverviewOutModel),
    "BillingExtension.DataModels")]
    public sealed class AzureStackQuotaOverviewOutModel
    {
        public string UserId { get; set; }
        public string SubscriptionId { get; set; }
        public List<AzureStackQuotaResourceOutModel> AzureStackQuotaResources { get; set; }

        /// <summary>
        /// Reused by the summary getter, which overwrites the three counts in place; a caller
        /// holding an earlier returned reference sees the counts from later reads.
        /// </summary>
        private Dictionary<AzureStackQuotaStatusEnum, int> _azureStackCollectiveQuotaStatus { get; set; }

        public Dictionary<AzureStackQuotaStatusEnum, int> AzureStackCollectiveQuotaStatus
        {
            get
            {
                // With no rows, a new empty dictionary is returned instead of zero counts, so the
                // three status keys are absent from the result.
                if (AzureStackQuotaResources.Count == 0)
                    return new Dictionary<AzureStackQuotaStatusEnum, int>();
                // Example: rows with statuses OK, OK, Critical give OK = 2, Warning = 0, Critical
                // = 1.
                var ok = AzureStackQuotaResources.Count(azs => azs.QuotaStatus == AzureStackQuotaStatusEnum.OK);
                var warning = AzureStackQuotaResources.Count(azs => azs.QuotaStatus == AzureStackQuotaStatusEnum.Warning);
                var critical = AzureStackQuotaResources.Count(azs => azs.QuotaStatus == AzureStackQuotaStatusEnum.Critical);
                _azureStackCollectiveQuotaStatus[AzureStackQuotaStatusEnum.OK] = ok;
                _azureStackCollectiveQuotaStatus[AzureStackQuotaStatusEnum.Warning] = warning;
                _azureStackCollectiveQuotaStatus[AzureStackQuotaStatusEnum.Critical] = critical;
                return _azureStackCollectiveQuotaStatus;
            }
        }

        public AzureStackQuotaOverviewOutModel()
        {
            AzureStackQuotaResources = new List<AzureStackQuotaResourceOutModel>();
            // Creates the dictionary that the summary getter indexes into and returns, so it must
            // exist before the first read.
            _azureStackCollectiveQuotaStatus = new Dictionary<AzureStackQuotaStatusEnum, int>();
        }
    }

    [TypeMetadataModel(typeof(AzureStackQuotaResourceOutModel),
    "BillingExtension.DataModels")]
    public sealed class AzureStackQuotaResourceOutModel
    {
        public string QuotaResourceName { get; set; }
        public string QuotaResourceDisplayName { get; set; }
        public string QuotaProvider { get; set; }
        public decimal ConsumptionPercentage { get; set; }
        public decimal ConsumedQuota { get; set; }
        public decimal MaxQuota { get; set; }
        public AzureStackQuotaStatusEnum QuotaStatus { get; set; }

        public string QuotaStatusString
        {
            get
            {
                return QuotaStatus.ToString();
            }
        }

        public string ConsumptionPercentageString
        {
            get
            {
                // No scaling is applied and the output has two decimals in the current culture,
                // e.g. 42.5 becomes "42.50 %".
                return ConsumptionPercentage.ToString("0.00") + " %";
            }
        }

        public string QuotaUsageString
        {
            get
            {
                // Both values are rounded to whole numbers with Math.Round's default to-even rule,
                // e.g. 2.5 consumed of 10.4 max shows "2 of 10".
                return System.Math.Round(ConsumedQuota).ToString("0") + " of " + System.Math.Round(MaxQuota).ToString("0");
            }
        }
    }

}
