/*
 * A plain data holder with four settable string properties and a DateTime update time, with no
 * logic or validation.
 */
using System;

namespace SelbeLix.WAP.VConnect.Platforms.Aws
{
    public class AwsEc2VmOperationAsyncResult
    {
        public string SubscriptionId { get; set; }

        public string ResourceId { get; set; }

        public string ResourceType { get; set; }

        public string JobStatus { get; set; }

        public DateTime UpdateTime { get; set; }
    }
}
