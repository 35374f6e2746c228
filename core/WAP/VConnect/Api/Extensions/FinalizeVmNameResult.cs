/*
 * Script result type carrying a FinalizeVmNameDetails payload with the finalized name.
 */
using SelbeLix.WAP.Common;

namespace SelbeLix.WAP.VConnect.Api.Extensions
{
    public class FinalizeVmNameResult : ScriptResult<FinalizeVmNameDetails>
    {
    }
}
