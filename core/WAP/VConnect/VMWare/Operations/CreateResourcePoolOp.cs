/*
 * Returns success at once when Disabled. Otherwise it loads the VM config, the subscription and
 * the config's vSphere connection, and hands them to CreateResourcePool. A false result or any
 * exception inside the try is reported as completed with error rather than thrown.
 */
using System;
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.Api.Engine.VMProvision;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;

namespace SelbeLix.WAP.VConnect.VMWare.Operations
{
    /// <summary>
    /// First step of a vCenter VM deployment: makes sure the subscription's resource pool exists on
    /// the VM's vCenter. Switched off (Disabled) when no pool is made per tenant.
    /// </summary>
    public class CreateResourcePoolOp : AbstractVCenterOperation
    {
        public CreateResourcePoolOp(IVConnectOpsProviderRepositoryFactory repository, JsonParameters inputParameters)
            : base(repository, inputParameters)
        {
        }

        public override string OpDescription => CAConstants.OperationDescription_CreateResourcePoolForTenantIfNeeded;

        public bool Disabled { get; set; }
        public int VMConfigDataId { get; set; }
        public string SubscriptionId { get; set; }

        public override OperationResult Execute()
        {
            if (Disabled)
            {
                return OperationResult.GetSuccess("No resource pool per tenant.");
            }
            // Exceptions from creating the repository are outside the try and are not caught here.
            using (var context = RepositoryFactory.Create())
            {
                try
                {
                    // The config comes first because the connection is looked up by its
                    // ConnectionId.
                    var vmConfig = context.GetVMConfig(SubscriptionId, VMConfigDataId);
                    var subscription = context.GetSubscriptionData(SubscriptionId);
                    var connection = context.GetVSphereConnection(vmConfig.ConnectionId);
                    // The context is passed as IVConnectRepository, so it must be one; otherwise
                    // the cast throws and the catch reports it.
                    if (new CreateResourcePool().Create((IVConnectRepository)context, subscription, vmConfig, connection))
                    {
                        return OperationResult.GetSuccess($"Resource pool '{subscription.ResourcePoolName}' is ready.");
                    }
                    return OperationResult.GetCompletedWithError($"{OpDescription}: resource pool '{subscription.ResourcePoolName}' could not be created.");
                }
                catch (Exception ex)
                {
                    // The first argument gives a short reason, and the second gives the full
                    // exception text with its stack trace.
                    return OperationResult.GetCompletedWithError($"{OpDescription}: {ex.Message}", ex.ToString());
                }
            }
        }
    }
}
