/*
 * Creates a VMware network for a subscription from a resource template and a network template
 * definition. Execute reads both templates and turns them into sanitized deployment parameters. It
 * then sends one create-mode VCenterNetworkInput to NetworksService.CreateOrUpdateVMwareNetwork
 * and maps the service outcome to an OperationResult. An exception marks the resource config as
 * errored instead of being thrown, and the operation has no asynchronous result.
 */
using System;
using System.Management.Automation;
using SelbeLix.Operations.Common;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.Api.Service;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Common;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using SelbeLix.WAP.VConnect.Public.Contracts.VSphere;
using SelbeLix.WAP.VConnect.ScriptExtensions;
using SelbeLix.WAP.VConnect.Api.Engine.VMProvision;

namespace SelbeLix.WAP.VConnect.VMWare.Operations
{
    public class CreateVMwareVirtualNetworkOp : AbstractVCenterOperation
    {
        public string NetworkName { get; set; }
        public int NetworkTemplateId { get; set; }
        public int ResourceConfigDataId { get; set; }
        public string UserEmailId { get; set; }
        public string SubscriptionId { get; set; }
        public string ResourceGroupName { get; set; }
        public long ResourceTemplateId { get; set; }

        public CreateVMwareVirtualNetworkOp(IVConnectOpsProviderRepositoryFactory repository, JsonParameters inputParameters) : base(repository, inputParameters)
        {
        }

        public override string OpDescription { get; } = "Recreates a Network in All VM clouds";
        public override OperationResult Execute()
        {
            using (var context = RepositoryFactory.Create())
            {
                try
                {
                    var resourceTemplateData = context.GetResourceTemplateData(ResourceTemplateId);
                    var templateData = context.GetVMTemplateDef(NetworkTemplateId);
                    // The sanitized parameter set can be null, so the lookups below use
                    // null-conditional access rather than assuming it exists.
                    var networkInParams = ParamDefHelper.GetSanitizedNetworkTemplateDeploymentParams(resourceTemplateData, NetworkName, templateData);
                    var service = new NetworksService(RepositoryFactory, false);
                    var outNetwork = service.CreateOrUpdateVMwareNetwork(SubscriptionId, new VCenterNetworkInput
                    {
                        ResourceConfigId = ResourceConfigDataId,
                        ConnectionId = VSphereConnectionData.ConnectionId,
                        ConnectionType = VSphereConnectionData.ConnectionType,
                        CreatedOrUpdatedBy = UserEmailId,
                        DisplayName = NetworkName,
                        IsCreateMode = true,
                        NetworkName = NetworkName,
                        ResourceGroupName = ResourceGroupName,
                        VirtualSwitchName = networkInParams?.Values.Find(p => p.Name == "VirtualSwitchName")?.Value ?? string.Empty,
                        NumPorts = networkInParams?.Values.Find(p => p.Name == "NumPorts")?.Value.TryParseInt() ?? 0
                    });


                    // The error message and details are passed through in both cases, so a failed
                    // service call reports its own reason.
                    return OperationResult.Get(outNetwork.IsSuccess ? OperationResultStatus.Success : OperationResultStatus.Failed, outNetwork.ErrorMessage, outNetwork.ErrorDetails);

                }
                catch (Exception e)
                {
                    // The exception text is stored on the resource config row so the failure shows
                    // on the resource itself, and the full exception goes back as detail.
                    string message = "Unable to create network:" + e.Message;

                    context.UpdateResourceConfigOnError(ResourceConfigDataId, message);
                    return OperationResult.GetCompletedWithError(message, e.ToString());

                }
            }

        }

        public override OperationResult GetAsyncResult(string asyncState)
        {
            // Only synchronous execution is supported.
            throw new NotSupportedException();
        }
    }

}
