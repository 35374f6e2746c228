/*
 * Creates or updates the SPF tenant user role for the subscription that owns a VM configuration
 * and reports the role's ID and name as a success result. Any exception after the repository
 * context opens is handed to FinishCreateSpfVmOp.OnError, together with the VM configuration if it
 * was loaded.
 */
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using System;

namespace SelbeLix.WAP.VConnect.Platforms.SpfVmCloud.Operations
{
    /// <summary>
    /// CreateTenantSpfVmOp
    /// </summary>
    public class CreateTenantSpfVmOp : SpfVmCloudVmOperationBase
    {
        public override string OpDescription
        {
            get
            {
                return nameof(CreateTenantSpfVmOp);
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="repository"></param>
        /// <param name="inputParameters"></param>
        public CreateTenantSpfVmOp(IVConnectOpsProviderRepositoryFactory repository, JsonParameters inputParameters) : base(repository, inputParameters)
        {
        }

        /// <summary>
        /// Execute
        /// </summary>
        /// <returns></returns>
        public override OperationResult Execute()
        {
            using (var context = RepositoryFactory.Create())
            {
                // Declared outside the try so the catch can pass it to OnError; it is still null
                // if GetVMConfig itself threw.
                IVMConfigData vm = null;
                try
                {
                    vm = context.GetVMConfig(SubscriptionId, VMConfigDataId);
                    var tenant = context.GetSubscriptionData(SubscriptionId);
                    // An existing-role lookup whose exceptions are swallowed, so a subscription
                    // with no registered role does not stop the create-or-update below.
                    try
                    {
                        SpfClient.GetUserRole(Guid.Parse(tenant.SubscriptionId));
                    }
                    catch (Exception)
                    {
                        //No userRole registered with this Id.
                    }
                    // The role name is the value Connection.GetUserRoleId returns for the tenant
                    // admin, an underscore, then the subscription id.
                    var userRoleName = Connection.GetUserRoleId(tenant.AdminId) + "_" + tenant.SubscriptionId.ToString();
                    // Guid.Parse throws on a malformed stamp, cloud or subscription id; the outer
                    // catch reports that as an operation error.
                    DataContracts.SystemCenter.SpfUserRole userRole = SpfClient.CreateOrUpdateTenant(Guid.Parse(Connection.VmmStampId), Guid.Parse(Connection.VmmCloudId), Guid.Parse(tenant.SubscriptionId), userRoleName);
                    return OperationResult.GetSuccess($"Spf Tenant User Role Created and Updated Successfully. ID: {userRole.ID}. Name: {userRole.Name}.", null);

                }
                catch (Exception ex)
                {
                    string reason = "Exception: " + ex.Message;
                    return FinishCreateSpfVmOp.OnError(OpDescription, context, vm, reason, ex.ToString(), false);
                }
            }

        }
    }
}
