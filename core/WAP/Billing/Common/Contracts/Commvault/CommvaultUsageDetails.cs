/*
 * Pairs usage records with the Commvault job progress that goes with them.
 */
namespace SelbeLix.WAP.Billing.Common.Contracts.Commvault
{
    using System.Collections.Generic;
    using SelbeLix.Billing.Contracts;

    public class CommvaultUsageDetails
    {
        public List<IUsageRecord> UsageRecords { get; set; }

        public CommvaultLastUsageData LastUsageData { get; set; }

        public bool IsSuspendProcessing()
        {
            // Without progress data, processing counts as suspended, the same as when every job
            // has been processed.
            if (this.LastUsageData == null)
            {
                return true;
            }

            return this.LastUsageData.IsAllJobsProcessed;
        }
    }
}
