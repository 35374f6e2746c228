/*
 * Summarizes Azure Stack quota health for one user's subscription. It holds a list of quota
 * resources, and each read of AzureStackCollectiveQuotaStatus counts how many are OK, Warning and
 * Critical. The counts go into one private dictionary that the constructor creates and later reads
 * reuse, so each read overwrites the three entries instead of building a new map.
 */
namespace SelbeLix.WAP.Billing.Common.DataContracts.AzureStack
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using SelbeLix.WAP.Billing.Common.Contracts.AzureStack;

    public class AzureStackQuotaOverviewOut
    {
        // Azure stack api called for the user
        public string UserId { get; set; }

        // Azure stack api called for the subscription of user
        public string SubscriptionId { get; set; }

        public string SubscriptionName { get; set; }

        // Azure Stack Quota resources
        public List<AzureStackQuotaResourceOut> AzureStackQuotaResources { get; set; }

        // Count Of Healthy, Warning, Critical Resources of the AzureStackQuotaResources
        private Dictionary<AzureStackQuotaStatusEnum, int> _azureStackCollectiveQuotaStatus { get; set; }
        public Dictionary<AzureStackQuotaStatusEnum, int> AzureStackCollectiveQuotaStatus
        {
            get
            {
                // With no resources a new empty dictionary is returned rather than zero counts, so
                // callers must not assume the three keys exist.
                if (AzureStackQuotaResources.Count == 0)
                {
                    return new Dictionary<AzureStackQuotaStatusEnum, int>();
                }

                // Each count scans the list once. Statuses OK, Warning, OK give 2, 1 and 0, and
                // any status other than these three adds to no count.
                var normalCount = AzureStackQuotaResources.Count(azs => azs.QuotaStatus == AzureStackQuotaStatusEnum.OK);
                var warningCount = AzureStackQuotaResources.Count(azs => azs.QuotaStatus == AzureStackQuotaStatusEnum.Warning);
                var criticalCount = AzureStackQuotaResources.Count(azs => azs.QuotaStatus == AzureStackQuotaStatusEnum.Critical);
                SetCollectiveQuotaStatus(normalCount, warningCount, criticalCount);
                // Returns the shared instance, so a dictionary kept from an earlier read changes
                // when the property is read again.
                return _azureStackCollectiveQuotaStatus;
            }
        }
        /// <summary>
        /// Writes all three keys, updating existing entries or adding missing ones, so Add never
        /// meets a repeated key.
        /// </summary>
        private void SetCollectiveQuotaStatus(int normalCount, int warningCount, int criticalCount)
        {
            // countOfHealthyResources
            if (_azureStackCollectiveQuotaStatus.ContainsKey(AzureStackQuotaStatusEnum.OK))
            {
                _azureStackCollectiveQuotaStatus[AzureStackQuotaStatusEnum.OK] = normalCount;
            }
            else
            {
                _azureStackCollectiveQuotaStatus.Add(AzureStackQuotaStatusEnum.OK, normalCount);
            }

            // countOfWarningResources
            if (_azureStackCollectiveQuotaStatus.ContainsKey(AzureStackQuotaStatusEnum.Warning))
            {
                _azureStackCollectiveQuotaStatus[AzureStackQuotaStatusEnum.Warning] = warningCount;
            }
            else
            {
                _azureStackCollectiveQuotaStatus.Add(AzureStackQuotaStatusEnum.Warning, warningCount);
            }

            // countOfCriticalResources
            if (_azureStackCollectiveQuotaStatus.ContainsKey(AzureStackQuotaStatusEnum.Critical))
            {
                _azureStackCollectiveQuotaStatus[AzureStackQuotaStatusEnum.Critical] = criticalCount;
            }
            else
            {
                _azureStackCollectiveQuotaStatus.Add(AzureStackQuotaStatusEnum.Critical, criticalCount);
            }
        }
        public AzureStackQuotaOverviewOut()
        {
            AzureStackQuotaResources = new List<AzureStackQuotaResourceOut>();
            // Must exist before any read of the status property, since SetCollectiveQuotaStatus
            // writes into it.
            this._azureStackCollectiveQuotaStatus = new Dictionary<AzureStackQuotaStatusEnum, int>();
        }
    }
}
