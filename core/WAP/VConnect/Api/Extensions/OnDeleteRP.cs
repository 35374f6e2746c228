/*
 * Resource-pool deletion operation. Its pool name and the CPU and memory quota values it must be
 * given are all stored by RPOperationBase.
 */
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.DataContracts.VM;
using SelbeLix.WAP.VConnect.Public.Contracts.VSphere;

namespace SelbeLix.WAP.VConnect.Api.Extensions
{
    public class OnDeleteRP : RPOperationBase
    {
        public OnDeleteRP(IVSphereConnectionData hc, string subscriptionId, string resourcePoolName, int cpuCoresQuota, long memoryMbQuota,
            string hostName = null) : base(hc, subscriptionId, resourcePoolName, cpuCoresQuota, memoryMbQuota, hostName)
        { }
    }
}
