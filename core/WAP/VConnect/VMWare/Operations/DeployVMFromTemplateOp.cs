/*
 * Loads the VM config, connection and subscription, and fills in the pool and folder names the VM
 * goes into. It builds the deployment script from the template name and data store, records the
 * config as in progress, then runs the script. Failures at any point, including a missing template
 * id, go to OnStepError with whatever config was loaded.
 */
using System;
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.Api.Engine.VMProvision;
using SelbeLix.WAP.VConnect.Api.Extensions;
using SelbeLix.WAP.VConnect.DataContracts.VM;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;

namespace SelbeLix.WAP.VConnect.VMWare.Operations
{
    /// <summary>
    /// Deploys the VM from its vCenter template through the OnCreateVM_DeployNewVMFromTemplate
    /// script, into the tenant's resource pool when one is made per tenant.
    /// </summary>
    public class DeployVMFromTemplateOp : AbstractVCenterOperation
    {
        public DeployVMFromTemplateOp(IVConnectOpsProviderRepositoryFactory repository, JsonParameters inputParameters)
            : base(repository, inputParameters)
        {
        }

        public override string OpDescription => CAConstants.OperationDescription_Deploy;

        public int VMConfigDataId { get; set; }
        public string SubscriptionId { get; set; }
        /// <summary>
        /// Passed to the script unchanged; it is the only script input here that does not come from
        /// the repository.
        /// </summary>
        public string DataStoreName { get; set; }

        public override OperationResult Execute()
        {
            using (var context = RepositoryFactory.Create())
            {
                IVMConfigData vmConfig = null;
                try
                {
                    vmConfig = context.GetVMConfig(SubscriptionId, VMConfigDataId);
                    var connection = context.GetVSphereConnection(vmConfig.ConnectionId);
                    var subscription = context.GetSubscriptionData(SubscriptionId);
                    // The VM goes into the tenant's pool and folder; its config keeps them for the steps that follow.
                    if (string.IsNullOrEmpty(vmConfig.GetCustomProperty("ResourcePoolName"))) vmConfig.SetCustomProperty("ResourcePoolName", subscription.ResourcePoolName);
                    // Like the pool name above, a value already on the config is kept, and only an
                    // empty or missing one takes the subscription's.
                    if (string.IsNullOrEmpty(vmConfig.GetCustomProperty("FolderName"))) vmConfig.SetCustomProperty("FolderName", subscription.FolderName);
                    // Whether a pool is made per tenant is read from the repository here, not from
                    // an operation property.
                    var script = new OnCreateVM_DeployNewVMFromTemplate(VSphereConnInfo.CreateFrom(connection), new VMwareVMLocation(vmConfig, subscription),
                        SubscriptionId, context.IsCreateResourcePoolPerTenant(), vmConfig.VMName, GetParamValues(vmConfig))
                    {
                        VMTemplateName = context.GetVMTemplateDef(vmConfig.VMTemplateId.Value).Name,
                        DataStoreName = DataStoreName
                    };
                    // The in-progress status is saved before the script starts, so it is stored
                    // even if the script then fails.
                    vmConfig.UpdateStatus(context, OpDescription, ResourceConfigOperationStatus.VMCreationInProgress);
                    context.SaveChanges();
                    return RunVMScript(context, vmConfig, script);
                }
                catch (Exception ex)
                {
                    return OnStepError(context, vmConfig, ex.Message, ex.ToString(), false);
                }
            }
        }
    }
}
