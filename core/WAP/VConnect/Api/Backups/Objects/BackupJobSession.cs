/*
 * Describes one run of a backup job: creation and queue times, result and status, the job and
 * machine, and whether it was full.
 */
using System;

namespace SelbeLix.WAP.VConnect.Api.Backups.Objects
{
    public class BackupJobSession
    {
        public string Name { get; set; }
        public Guid Id { get; set; }
        public Guid SessionId { get; set; }
        public DateTime SessionCreationTime { get; set; }
        public string SessionResult { get; set; }
        public string Status { get; set; }

        public string JobName { get; set; }
        /// <summary>
        /// Text here, while BackupJobDetail.Id is a Guid, so matching them needs a conversion.
        /// </summary>
        public string JobId { get; set; }
        public string VirtualMachine { get; set; }

        public string Reason { get; set; }
        public DateTime QueuedTime { get; set; }
        public bool IsFullBackup { get; set; }
    }
}
