/*
 * Base for resource-pool operations. The pool name is passed as the first argument of a new
 * VMwareVMLocation, with the other two arguments null. The CPU core and memory quotas are kept as
 * properties.
 */
using SelbeLix.WAP.VConnect.DataContracts.VM;
using SelbeLix.WAP.VConnect.Public.Contracts.VSphere;

namespace SelbeLix.WAP.VConnect.Api.Extensions
{
    public class RPOperationBase : TenantOperationBase
    {
        public int CpuCoresQuota { get; set; }
        public long MemoryMBQuota { get; set; }

        public RPOperationBase(IVSphereConnectionData hc, string subscriptionId, string resourcePoolName, int cpuCoresQuota, long memoryMbQuota,
             string hostName = null)
            : base(hc, new VMwareVMLocation(resourcePoolName, null, null), subscriptionId, hostName)
        {
            CpuCoresQuota = cpuCoresQuota;
            MemoryMBQuota = memoryMbQuota;
        }
    }
}
