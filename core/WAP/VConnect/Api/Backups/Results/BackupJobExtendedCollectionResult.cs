/*
 * Script result whose payload is a list of BackupJobExtended entries.
 */
using System.Collections.Generic;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.Backups.Objects;

namespace SelbeLix.WAP.VConnect.Api.Backups.Results
{
    public class BackupJobExtendedCollectionResult : ScriptResult<List<BackupJobExtended>>
    { }
}
