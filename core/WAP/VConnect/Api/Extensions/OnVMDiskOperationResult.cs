/*
 * Script result type carrying a VMDiskOperationResult with a disk name and size.
 */
using SelbeLix.WAP.Common;

namespace SelbeLix.WAP.VConnect.Api.Extensions
{
    public class OnVMDiskOperationResult : ScriptResult<VMDiskOperationResult>
    {
    }
}
