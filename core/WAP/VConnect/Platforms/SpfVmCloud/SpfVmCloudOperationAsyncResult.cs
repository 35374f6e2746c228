/*
 * Snapshot of an SPF job's identity and status, plus the subscription, the cloud and optionally
 * the VM it concerns, refreshed by Update each time new job data arrives.
 */
using SelbeLix.WAP.SpfClient.Common;
using SelbeLix.WAP.VConnect.DataContracts.SystemCenter;
using System;

namespace SelbeLix.WAP.VConnect.Platforms.SpfVmCloud
{
    public class SpfVmCloudOperationAsyncResult
    {
        public Guid StampId { get; set; }

        public Guid CloudId { get; set; }

        public Guid JobId { get; set; }

        public Guid SubscriptionId { get; set; }

        public string ResourceId { get; set; }

        public string ResourceType { get; set; }

        public string JobStatus { get; set; }

        public DateTime UpdateTime { get; set; }

        public SpfVmCloudOperationAsyncResult()
        {
        }

        public SpfVmCloudOperationAsyncResult(SpfJob spfJob, Guid subscriptionId, SpfVmCloudConnection connection = null, SpfVirtualMachine spfVm = null)
        {
            Update(spfJob, subscriptionId, connection, spfVm);
        }

        public void Update(SpfJob spfJob, Guid subscriptionId, SpfVmCloudConnection connection = null, SpfVirtualMachine spfVm = null)
        {
            StampId = spfJob.StampId;
            JobId = spfJob.ID;
            JobStatus = spfJob.Status;
            // Stamped in UTC at each Update rather than taken from the job.
            UpdateTime = DateTime.UtcNow;
            // Guid.Parse throws if VmmCloudId is not a GUID; without a connection CloudId becomes
            // Guid.Empty.
            CloudId = (connection != null) ? Guid.Parse(connection.VmmCloudId) : Guid.Empty;
            SubscriptionId = subscriptionId;

            // ResourceId and ResourceType change only when a VM is passed, so an Update without
            // one keeps the earlier values.
            if (spfVm != null)
            {
                ResourceId = spfVm.UniqueId.ToString();
                ResourceType = "VirtualMachine";
            }
        }
    }
}
