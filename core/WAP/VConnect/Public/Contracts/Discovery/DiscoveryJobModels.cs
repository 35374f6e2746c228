using System;
using System.Collections.Generic;
using System.Linq;

namespace SelbeLix.WAP.VConnect.Public.Contracts.Discovery
{
    /// <summary>
    /// One platform connection a discovery job runs against.
    /// </summary>
    public class DiscoveryJobConfig
    {
        public int ConnectionId { get; set; }
    }

    /// <summary>
    /// Request to start a discovery job: one config per connection to discover.
    /// </summary>
    public class DiscoveryJobInput
    {
        public List<DiscoveryJobConfig> Configs { get; set; }
    }

    /// <summary>
    /// A discovery job as the API returns it, with its configs read back from the stored JSON.
    /// </summary>
    public class DiscoveryJobOut
    {
        public DiscoveryJobOut()
        {
        }

        public DiscoveryJobOut(IDiscoveryJobData job)
        {
            this.Id = job.Id;
            this.CreatedDate = job.CreatedDate;
            this.StartDate = job.StartDate;
            this.CompletedDate = job.CompletedDate;
            this.DiscoveryJobDeploymentId = job.DiscoveryJobDeploymentId;
            this.SubmittedByUser = job.SubmittedByUser;
            this.Messages = job.Messages;
            this.Configs = job.GetDiscoveryJobConfigs()?.ToList() ?? new List<DiscoveryJobConfig>();
        }

        public long Id { get; set; }

        public DateTime CreatedDate { get; set; }

        public DateTime? StartDate { get; set; }

        public DateTime? CompletedDate { get; set; }

        public long? DiscoveryJobDeploymentId { get; set; }

        public string SubmittedByUser { get; set; }

        public string Messages { get; set; }

        public List<DiscoveryJobConfig> Configs { get; set; }
    }
}
