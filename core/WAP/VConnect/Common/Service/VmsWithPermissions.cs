/*
 * Filters a list of VM configurations down to those the connected user may read, keeping the input
 * order. A VM passes when the user is a subscription admin, or when the given permitted entities
 * grant read access to the VM's resource group; an empty input gives an empty list.
 */
using SelbeLix.WAP.VConnect.Persistence.Sql.Data;
using System.Collections.Generic;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.Common.Permissions;
using SelbeLix.WAP.VConnect.DataContracts.Roles;

namespace SelbeLix.WAP.VConnect.Common.Service
{
    class VMsWithPermissions
    {
        public VMsWithPermissions()
        { 

        }

        public static List<VMConfigSubscription> GetVMsWithReadAccess(IVConnectRepositoryFactory rf, string subscriptionId ,List<VMConfigSubscription> allVMConfigs,
            ConnectedUserInfo userInfo, ConnectedUserPermittedEntities permissions)
        {
            List<VMConfigSubscription> vmsWithReadAccess = new List<VMConfigSubscription>();
            foreach (var vm in allVMConfigs)
            {
                if (VMHasReadAccess(rf,vm,subscriptionId,userInfo,permissions))
                {
                    vmsWithReadAccess.Add(vm);
                }
            }

            return vmsWithReadAccess;
        }

        private static bool VMHasReadAccess(IVConnectRepositoryFactory rf,VMConfigSubscription vm, string subscriptionId, ConnectedUserInfo userInfo,
            ConnectedUserPermittedEntities permissions)
        {
            // Admin status is looked up per VM through a new PermissionManager; an admin gets
            // every VM without the resource group check.
            PermissionManager permissionManager = new PermissionManager(rf);
            var isSubscriptionAdmin = permissionManager.IsSubscriptionAdmin(subscriptionId, userInfo.UserId);
            if (isSubscriptionAdmin)
            {
                return true;
            }

            // Non-admins are judged by the VM config's resource group id alone.
            var hasResourceAccess = permissions.HasResourceGroupReadAccess(vm.VMConfig.ResourceGroupId);
            if (hasResourceAccess)
            {
                return true;
            }

            return false;
        }
    }
}
