/*
 * Binds the generic ScriptResult to VMwareClientSideTask as a named result type.
 */
using SelbeLix.WAP.Common;

namespace SelbeLix.WAP.VConnect.ScriptExtensions.VMware.Objects
{
    public class VMwareClientSideTaskResult : ScriptResult<VMwareClientSideTask>
    { }
}
