/*
 * Plain data record pairing a subscription and resource with a job status and the time it was last
 * updated.
 */
using System;
namespace SelbeLix.WAP.VConnect.Platforms.OpenStack
{

    public class OpenStackVmOperationasyncResult
    {
        public string SubscriptionId { get; set; }
        public string ResourceId { get; set; }
        public string ResourceType { get; set; }
        public string JobStatus { get; set; }
        public DateTime UpdateTime { get; set; }
    }
}
