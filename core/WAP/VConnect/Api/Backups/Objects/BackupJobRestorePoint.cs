/*
 * Describes one restore point of a backup job: when it was made, in local and UTC time, its type,
 * corruption and consistency flags, size, and the machine and platform it belongs to, plus Hyper-V
 * host and storage details.
 */
using System;

namespace SelbeLix.WAP.VConnect.Api.Backups.Objects
{
    public class BackupJobRestorePoint
    {
        public string Name { get; set; }
        public Guid Id { get; set; }
        public Guid JobId { get; set; }
        public string JobName { get; set; }
        public Guid OriginalOibId { get; set; }
        public DateTime CreationTime { get; set; }
        public DateTime CreationTimeUtc { get; set; }
        public string Type { get; set; }
        public bool IsCorrupted { get; set; }
        public bool IsConsistent { get; set; }
        /// <summary>
        /// Size here is a long, while BackupJobObject carries its size only as text.
        /// </summary>
        public long ApproxSize { get; set; }
        public long EffectiveMemoryMb { get; set; }
        public string DisplayName { get; set; }


        public string VirtualMachine { get; set; }
        public string BackupPlatform { get; set; }
        public string State { get; set; }

        public int BackupConnectionId { get; set; }
        public string SubscriptionId { get; set; }

        public string HyperVVMId { get; set; }
        public string HyperVVMName { get; set; }
        public string HyperVHostName { get; set; }
        public string HyperVVMStoragePathOnHost { get; set; }
    }
}
