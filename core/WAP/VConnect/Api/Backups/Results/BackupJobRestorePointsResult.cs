/*
 * Script result whose payload is a list of BackupJobRestorePoint entries.
 */
using System.Collections.Generic;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.Backups.Objects;

namespace SelbeLix.WAP.VConnect.Api.Backups.Results
{
    public class BackupJobRestorePointsResult : ScriptResult<List<BackupJobRestorePoint>>
    { }
}
