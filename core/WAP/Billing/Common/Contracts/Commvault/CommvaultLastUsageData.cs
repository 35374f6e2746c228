/*
 * Tracks progress through a batch of Commvault jobs: the total job count, the last processed
 * position and whether all are done. It can be rebuilt from a JSON string.
 */
namespace SelbeLix.WAP.Billing.Common.Contracts.Commvault
{
    using System;
    using Newtonsoft.Json;

    public class CommvaultLastUsageData
    {
        public long LastProcessedId { get; set; }

        public long TotalNumberOfJobs { get; set; }

        public bool IsAllJobsProcessed { get; set; }

        public DateTime LastProcessedTime { get; set; }

        public CommvaultLastUsageData()
        {
        }

        public CommvaultLastUsageData(string usageString)
        {
            // Deserializes into a temporary instance and copies its values onto this one, because
            // a constructor cannot replace itself.
            DataMapper.Map(JsonConvert.DeserializeObject<CommvaultLastUsageData>(usageString), this);
        }

        /// <summary>
        /// set last  processed id
        /// </summary>
        /// <param name="totalNumberofJobsProcessed"> </param>
        public void SetTotalNumberOfProcessedJobs(long totalNumberofJobsProcessed)
        {
            // With TotalNumberOfJobs 50, passing 50 sets the flag and resets LastProcessedId to 0,
            // while passing 30 stores 30 and clears the flag.
            if (this.TotalNumberOfJobs == totalNumberofJobsProcessed)
            {
                this.IsAllJobsProcessed = true;
                this.LastProcessedId = 0;
            }
            else
            {
                this.LastProcessedId = totalNumberofJobsProcessed;
                this.IsAllJobsProcessed = false;
            }
        }
    }
}
