/*
 * Script result whose payload is one BackupSchedulesCount.
 */
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Common.Backups.Objects;

namespace SelbeLix.WAP.VConnect.Api.Backups.Results
{
    public class BackupJobsCountResult : ScriptResult<BackupSchedulesCount>
    { }
}
