/*
 * VM deletion operation built from a location, a subscription, a name and an optional VM id. It
 * adds no members beyond those that VMOperationBase stores.
 */
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.DataContracts.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.VM;
using SelbeLix.WAP.VConnect.Public.Contracts.VSphere;

namespace SelbeLix.WAP.VConnect.Api.Extensions
{
    public class OnDeleteVM : VMOperationBase
    {
        public OnDeleteVM(IVSphereConnectionData hc, VMwareVMLocation vmLocation, string subscriptionId, string vmName, string vmId=null)
            : base(hc, vmLocation, subscriptionId, vmName, vmId)
        {
        }
    }
}
