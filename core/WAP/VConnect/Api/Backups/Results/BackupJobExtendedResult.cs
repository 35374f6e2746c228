/*
 * Script result whose payload is a single BackupJobExtended.
 */
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.Backups.Objects;

namespace SelbeLix.WAP.VConnect.Api.Backups.Results
{
    public class BackupJobExtendedResult : ScriptResult<BackupJobExtended>
    { }
}
