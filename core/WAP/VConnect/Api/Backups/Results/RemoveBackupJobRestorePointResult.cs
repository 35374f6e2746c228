/*
 * Result of removing restore points: the wrapped detail reports how many were attempted, passed
 * and failed, an error message, and the job and machine involved.
 */
using SelbeLix.WAP.Common;
using System;

namespace SelbeLix.WAP.VConnect.Api.Backups.Results
{
    public class RemoveBackupJobRestorePointResult : ScriptResult<RemoveBackupJobRestorePointResultDetail>
    { }

    public class RemoveBackupJobRestorePointResultDetail
    {
        public int TotalCount { get; set; }
        public int PassCount { get; set; }
        public int FailedCount { get; set; }
        public string ErrorMessage { get; set; }
        public Guid JobId { get; set; }
        public string JobName { get; set; }
        public string VMName { get; set; }
    }
}
