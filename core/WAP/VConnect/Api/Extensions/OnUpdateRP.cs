/*
 * Resource-pool update operation. The pool name goes into the base location, and the new CPU core
 * and memory quotas are stored by RPOperationBase.
 */
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.DataContracts.VM;
using SelbeLix.WAP.VConnect.Public.Contracts.VSphere;

namespace SelbeLix.WAP.VConnect.Api.Extensions
{
    public class OnUpdateRP : RPOperationBase
    {
        public OnUpdateRP(IVSphereConnectionData hc, string subscriptionId, string resourcePoolName, int cpuCoresQuota, long memoryMbQuota,
            string hostName = null)
                : base(hc, subscriptionId, resourcePoolName, cpuCoresQuota, memoryMbQuota, hostName)
        { }
    }
}
