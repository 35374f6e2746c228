/*
 * Operation on a single VM that carries a timeout in seconds. The connection, location,
 * subscription and VM name go to VMOperationBase, while timeoutSecs is copied unchanged into
 * Timeout.
 */
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.DataContracts.VM;
using SelbeLix.WAP.VConnect.Public.Contracts.VSphere;

namespace SelbeLix.WAP.VConnect.Api.Extensions
{
    public class GetVMCustomizationStatusCommand : VMOperationBase
    {
        public int Timeout { get; set; }

        public GetVMCustomizationStatusCommand(VSphereConnInfo vsc, VMwareVMLocation vmLocation, string vmName, int timeoutSecs,
            string subscriptionId)
            : base(vsc, vmLocation, subscriptionId, vmName)
        {
            Timeout = timeoutSecs;
        }
    }
}
