/*
 * Script result type whose payload is a VMwareTaskDetails snapshot of a task.
 */
using SelbeLix.WAP.Common;

namespace SelbeLix.WAP.VConnect.Api.Extensions
{
    public class ScriptVMwareTaskAsyncResult : ScriptResult<VMwareTaskDetails>
    {
    }
}
