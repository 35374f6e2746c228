/*
 * Tenant operation that carries the list of VMs to migrate. It passes an empty-constructed
 * VMwareVMLocation, no subscription id and the optional host name to the base.
 */
using SelbeLix.WAP.VConnect.DataContracts.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.VM;
using SelbeLix.WAP.VConnect.Public.Contracts.VSphere;

namespace SelbeLix.WAP.VConnect.Api.Extensions
{
    public class MigrateVMsToFolders : TenantOperationBase
    {
        public VMListToMigrate VMsToMigrate { get; set; }

        public MigrateVMsToFolders(IVSphereConnectionData hc, VMListToMigrate vmsToMigrate, string hostName = null)
            : base(hc, new VMwareVMLocation(), null, hostName)
        {
            VMsToMigrate = vmsToMigrate;
        }
    }
}
