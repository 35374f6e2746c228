/*
 * Script result whose payload is a list of VeeamBackupRepository entries.
 */
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.DataContracts.Veeam;
using System.Collections.Generic;

namespace SelbeLix.WAP.VConnect.Api.Backups.Results
{
    public class BackupServerRepositoriesResult : ScriptResult<List<VeeamBackupRepository>>
    { }
}
