/*
 * Script result whose payload is a list of BackupUsageDetails entries.
 */
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.Backups.Objects;
using System.Collections.Generic;

namespace SelbeLix.WAP.VConnect.Api.Backups.Results
{
    public class BackupUsageDetailsResult : ScriptResult<List<BackupUsageDetails>>
    { }
}
