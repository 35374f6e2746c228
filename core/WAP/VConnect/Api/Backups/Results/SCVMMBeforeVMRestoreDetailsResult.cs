/*
 * Script result whose payload is one SCVMMBeforeVMRestoreDetails.
 */
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.Backups.Objects;

namespace SelbeLix.WAP.VConnect.Api.Backups.Results
{
    public class SCVMMBeforeVMRestoreDetailsResult : ScriptResult<SCVMMBeforeVMRestoreDetails>
    { }
}
