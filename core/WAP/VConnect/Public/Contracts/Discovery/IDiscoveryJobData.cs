/*
 * A discovery job record with creation, optional start and completion times, submitter, messages
 * and a JSON config string. Typed configs are passed in and read back through the
 * SetDiscoveryJobConfigs and GetDiscoveryJobConfigs pair.
 */
using System;
using System.Collections.Generic;

namespace SelbeLix.WAP.VConnect.Public.Contracts.Discovery
{
    public interface IDiscoveryJobData
    {
        DateTime CreatedDate { get; set; }

        DateTime? StartDate { get; set; }

        DateTime? CompletedDate { get; set; }

        long? DiscoveryJobDeploymentId { get; set; }

        long Id { get; set; }

        string SubmittedByUser { get; set; }

        string Messages { get; set; }

        string ConfigJson { get; set; }

        void SetDiscoveryJobConfigs(IEnumerable<DiscoveryJobConfig> configs);

        IEnumerable<DiscoveryJobConfig> GetDiscoveryJobConfigs();
    }
}
