/*
 * Loads the VM config, its vSphere connection, the subscription and the template definition. It
 * then builds the customization script with the size's CPU cores and memory and runs it through
 * RunVMScript. Any exception on the way is passed to OnStepError together with the config.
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
    /// Customizes the deployed VM (guest OS settings, CPU and memory of its size) through the
    /// OnCreateVM_CustomizeVM script of the template's OS platform.
    /// </summary>
    public class CustomizeVMOp : AbstractVCenterOperation
    {
        public CustomizeVMOp(IVConnectOpsProviderRepositoryFactory repository, JsonParameters inputParameters)
            : base(repository, inputParameters)
        {
        }

        public override string OpDescription => CAConstants.OperationDescription_CustomizeVM;

        public int VMConfigDataId { get; set; }
        public string SubscriptionId { get; set; }

        public override OperationResult Execute()
        {
            using (var context = RepositoryFactory.Create())
            {
                // Declared outside the try so the catch can hand it on; it is still null there if
                // GetVMConfig itself threw.
                IVMConfigData vmConfig = null;
                try
                {
                    vmConfig = context.GetVMConfig(SubscriptionId, VMConfigDataId);
                    var connection = context.GetVSphereConnection(vmConfig.ConnectionId);
                    var subscription = context.GetSubscriptionData(SubscriptionId);
                    // A config without a VMTemplateId makes .Value throw
                    // InvalidOperationException, which ends in OnStepError.
                    var templateDef = context.GetVMTemplateDef(vmConfig.VMTemplateId.Value);
                    // The template's Platform is passed as its enum name, and the VM name and
                    // parameter values come from the config.
                    var script = new OnCreateVM_CustomizeVM(VSphereConnInfo.CreateFrom(connection), new VMwareVMLocation(vmConfig, subscription),
                        SubscriptionId, vmConfig.VMName, templateDef.Platform.ToString(), GetParamValues(vmConfig))
                    {
                        CPUCores = vmConfig.ComputeInstance.CPUCores,
                        MemoryMB = vmConfig.ComputeInstance.MemoryMB
                    };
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
