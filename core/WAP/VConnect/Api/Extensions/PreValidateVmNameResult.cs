/*
 * Script result type carrying a PreValidateVmNameDetails payload for name validation.
 */
using SelbeLix.WAP.Common;

namespace SelbeLix.WAP.VConnect.Api.Extensions
{
    public class PreValidateVmNameResult : ScriptResult<PreValidateVmNameDetails>
    {
    }
}
