/*
 * Resource-pool creation operation. It adds nothing to RPOperationBase, which stores the pool name
 * and the CPU core and memory quotas.
 */
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.DataContracts.VM;
using SelbeLix.WAP.VConnect.Public.Contracts.VSphere;

namespace SelbeLix.WAP.VConnect.Api.Extensions
{
    public class OnCreateRP : RPOperationBase
    {
        public OnCreateRP(IVSphereConnectionData hc, string subscriptionId, string resourcePoolName, int cpuCoresQuota, long memoryMbQuota,
            string hostName = null) : base(hc, subscriptionId, resourcePoolName, cpuCoresQuota, memoryMbQuota, hostName)
        { }
    }
}
