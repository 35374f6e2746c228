/*
 * Script result whose payload is a list of VMBackupUsageDetails entries.
 */
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.Backups.Objects;
using System.Collections.Generic;

namespace SelbeLix.WAP.VConnect.Api.Backups.Results
{
    public class VMBackupUsageDetailsResult : ScriptResult<List<VMBackupUsageDetails>>
    { }
}
