/*
 * Script result whose payload is a single BackupJobDetail.
 */
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.Backups.Objects;

namespace SelbeLix.WAP.VConnect.Api.Backups.Results
{
    public class BackupJobDetailResult : ScriptResult<BackupJobDetail>
    {}
}
