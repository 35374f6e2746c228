/*
 * Tenant operation naming a network and its DVSwitch for deletion. It passes an empty-constructed
 * VMwareVMLocation and a null subscription and host name to the base.
 */
using SelbeLix.WAP.Common;
using SelbeLix.WAP.Common.PowerShell;
using SelbeLix.WAP.VConnect.DataContracts.VM;
using SelbeLix.WAP.VConnect.Public.Contracts.VSphere;

namespace SelbeLix.WAP.VConnect.Api.Extensions
{
    public class OnDeleteNetwork : TenantOperationBase
    {
        public string NetworkName { get; set; }
        public string DVSwitch { get; set; }
        public OnDeleteNetwork(IVSphereConnectionData hc, string networkName, string dvSwitch) : base(hc, new VMwareVMLocation(), null, null)
        {
            NetworkName = networkName;
            DVSwitch = dvSwitch;
        }
    }
}
