/*
 * Script result type carrying a VMCustomizationStatus payload for one VM.
 */
using SelbeLix.WAP.Common;

namespace SelbeLix.WAP.VConnect.Api.Extensions
{
    public class VMCustomizationStatusResult : ScriptResult<VMCustomizationStatus>
    {
    }
}
