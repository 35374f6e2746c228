/*
 * Operation on one VM, built from VirtualMachineDetails with a null host name, that carries the IP
 * address given as ipAddress.
 */
using SelbeLix.WAP.Common;
using SelbeLix.WAP.Common.PowerShell;
using SelbeLix.WAP.VConnect.DataContracts.VM;
using SelbeLix.WAP.VConnect.Public.Contracts.VSphere;

namespace SelbeLix.WAP.VConnect.Api.Extensions
{
    public class OnCreateRDPFile : VMOperationBase
    {
        public string IpAddress { get; set; }

        public OnCreateRDPFile(IVSphereConnectionData hc, VirtualMachineDetails vmDetails, string ipAddress)
            : base(hc, vmDetails, null)
        {
            IpAddress = ipAddress;
        }
    }
}
