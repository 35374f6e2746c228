/*
 * Script result type carrying a MigrateVMsToFoldersResultDetails payload of migration outcomes.
 */
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.DataContracts.VM;

namespace SelbeLix.WAP.VConnect.Api.Extensions
{
    public class MigrateVMsToFoldersResult : ScriptResult<MigrateVMsToFoldersResultDetails>
    {
    }
}
