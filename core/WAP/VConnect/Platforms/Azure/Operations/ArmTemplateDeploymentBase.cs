/*
 * Shared base for Azure operations that deploy an ARM template for one VM configuration record. It
 * finds the template file on disk and builds the deployment parameters JSON, creating or looking
 * up the virtual network on the way. Later it polls the deployment by name and writes the outcome
 * back to the record. GetTemplatePath resolves the file. GetParametersJson layers template
 * defaults, input parameters, the record's template-definition values and fixed network and
 * security-group values. GetAsyncResult reads the deployment, appends failed-step text from
 * GetDeploymentOpsStatus and hands the result to UpdateVMConfigStatus, which saves it.
 * ArmTemplateFileName and DeploymentName are filled with defaults when empty, so the methods that
 * set them must run before code that reads them.
 */
using SelbeLix.Operations.Common;
using SelbeLix.WAP.Common;
using ParamVal = SelbeLix.WAP.Common.ParamVal;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.Azure;
using SelbeLix.WAP.VConnect.Platforms.Azure.Operations;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using Microsoft.Azure.Management.Resources.Models;
using Microsoft.Rest.Azure;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace SelbeLix.WAP.VConnect.Platforms.Azure.Operations
{
    public abstract class ArmTemplateDeploymentBase : AbstractAzureOperation
    {
        /// <summary>
        /// Together with SubscriptionId, this identifies the VM configuration record that
        /// GetAsyncResult and UpdateVMConfigStatus read and write.
        /// </summary>
        public int VMConfigDataId { get; set; }
        public string ResourceGroupName { get; set; }
        public string ArmTemplateFileName { get; set; }
        /// <summary>
        /// When empty, GetParametersJson sets this to "VConnectOperation-" plus the VM name, so
        /// that call must come before anything that uses the deployment name.
        /// </summary>
        public string DeploymentName { get; set; }

        protected ArmTemplateDeploymentBase(IVConnectOpsProviderRepositoryFactory repository, JsonParameters inputParameters) :
            base(repository, inputParameters)
        {

        }

        /// <summary>
        /// Later steps override earlier ones: template default, then an input parameter with the
        /// same key, then the record's template-definition values, then vmName, the network
        /// parameters and networkSecurityGroupName. Input parameters are applied only for keys that
        /// the template's defaults already contain.
        /// </summary>
        protected string GetParametersJson(string templateJson, IVMConfigData v, string securityGroupName)
        {
            ArmTemplate templ = ArmTemplate.LoadFromJson(templateJson);
            ArmParameters armTemplateParams = templ.GetDefaultParameters();
            // Stays empty, and no network is created or looked up, unless the template declares a
            // NetworkName parameter.
            string networkName = "";

            foreach (var kvp in armTemplateParams)
            {
                // if we have a value for the parameter in the input params use it, else the default will be used
                if (this.InputParameters.ContainsKey(kvp.Key))
                {
                    armTemplateParams.AddOrReplace(kvp.Key, this.InputParameters[kvp.Key]);
                }
            }

            if(string.IsNullOrEmpty(this.DeploymentName))
            {
                this.DeploymentName = $"VConnectOperation-{v.VMName}";
            }

            // This runs after the input overlay, so a stored template-definition value wins over
            // an input parameter with the same name.
            UpdateTemplateDefParams(v, armTemplateParams);

            // Always taken from the record, replacing any value from defaults or inputs.
            armTemplateParams.AddOrReplace("vmName", v.VMName);

            // vnet
            if (armTemplateParams.ContainsKey("NetworkName"))
            {
                networkName = armTemplateParams["NetworkName"].value;
                if (string.IsNullOrEmpty(networkName))
                {
                    SelbeLixOpError.Throw("Network Name is empty");
                }

                AzureNetworkInfo networkDetails;
                // The literal value "VNet" asks for a dedicated network. For example, VM "web1" in
                // subscription "s1" gets "VNetweb1s1". Any other value must name an existing
                // network.
                if (networkName == "VNet")
                {
                    networkName = $"VNet{v.VMName}{this.SubscriptionId}"; //Create network with VM name appended
                    networkDetails = CreateNetwork(networkName, v.VMName);
                }
                else
                {
                    networkDetails = GetNetworkDetails(networkName);
                }

                // The resolved name, subnet and resource group replace whatever the template or
                // inputs supplied, so the deployment points at the real network.
                armTemplateParams.AddOrReplace("NetworkName", networkDetails.Name);
                armTemplateParams.AddOrReplace("subnetName", networkDetails.SubnetName);
                armTemplateParams.AddOrReplace("networkResourceGroup", networkDetails.ResourceGroupName);
            }

            armTemplateParams.AddOrReplace("networkSecurityGroupName", securityGroupName);

            var parameters = armTemplateParams.GetJson();

            // Only parameter names are logged, not their values.
            EventLogLogger.LogInfo("Deploying Arm Template. {0}Template: {0}{1}{0}Paramenters:{0}{2}", Environment.NewLine, templateJson,
                string.Join(", ", armTemplateParams.Select(p => p.Key)));

            return parameters;
        }

        /// <summary>
        /// If ArmTemplateFileName is unset, it becomes the definition name plus ".json" (for
        /// example "Win2016" becomes "Win2016.json"). The base folder is then searched under
        /// bin\ArmTemplates, then ArmTemplates, then the base folder itself. The first existing
        /// file wins, and null is returned when none exists.
        /// </summary>
        protected string GetTemplatePath( string vmTemplateDefName)
        {
            if (string.IsNullOrEmpty(ArmTemplateFileName))
            {
                ArmTemplateFileName = vmTemplateDefName + ".json";
            }

            var baseFolder = AppDomain.CurrentDomain.BaseDirectory;
            string[] potentialPaths = new string[]
            {
                @"bin\ArmTemplates",
                "ArmTemplates",
                ""
            };

            string fullPath = null;
            foreach (string path in potentialPaths)
            {
                // Combining with the empty entry yields the file directly in the base folder.
                string candidatePath = Path.Combine(baseFolder, path, ArmTemplateFileName);

                if (File.Exists(candidatePath))
                {
                    fullPath = candidatePath;
                    break;
                }
            }

            return fullPath;
        }

        /// <summary>
        ///  update templateDef params with array param.
        /// </summary>
        protected void UpdateTemplateDefParams(IVMConfigData v, ArmParameters armTemplateParams)
        {
            //Iterate over the properties and update the arm params if the propery name exists
            var currentTemplateParams = ParamDefHelper.GetParamValues(v.TemplateDefParamValuesString);

            // Each stored value replaces the value of the template parameter whose name matches
            // when case is ignored, keeping the template's own spelling of the key. Names the
            // template does not declare are skipped, so no parameter is added here.
            foreach (ParamVal ikvp in currentTemplateParams.Values)
            {
                var currentKeys = armTemplateParams.Keys;
                var key = currentKeys.FirstOrDefault(p => p.Equals(ikvp.Name, StringComparison.OrdinalIgnoreCase));

                if (key != null)
                {
                    armTemplateParams[key].value = ikvp.Value;
                }
            }
        }

        /// <summary>
        /// OperationStatus is always set. CurrentState changes only when a state is passed and
        /// differs from the current one. For example, message "Started", status X and state Y give
        /// "Started. Moving to opState: X. In State: Y", with ". Moving to State: Z" appended when
        /// the state changes to Z.
        /// </summary>
        public static void UpdateStatus(IVMConfigData v, IVConnectOpsProviderRepository context, string opMessage, ResourceConfigOperationStatus currentStatus, ResourceConfigState? currentState = null,
                                        bool isError = false, string stackTrace = null)
        {
            string opStatus = "Moving to opState: " + currentStatus.ToString();
            string stateMsg = "In State: " + v.CurrentState.ToString(); //Debug info

            v.OperationStatus = currentStatus;
            if (currentState != null && v.CurrentState != currentState.Value)
            {
                v.CurrentState = currentState.Value;
                stateMsg += ". Moving to State: " + currentState.Value.ToString();
            }

            string msg = $"{opMessage}. {opStatus}. {stateMsg}";

            context.UpdateVMConfigLastOperation(v, msg, stackTrace);
        }

        public override OperationResult GetAsyncResult(string asyncState)
        {

            using (var context = this.RepositoryFactory.Create()) //NOTE: IT's VERY IMPORTANT TO DISPOSE THIS REPOSITORY
            {
                try
                {
                    // asyncState is JSON that supplies the deployment name. The resource group
                    // comes from this instance, not from asyncState.
                    ArmDeploymentAsyncResult deploymentResult = new JsonObject(asyncState).GetObject<ArmDeploymentAsyncResult>();

                    DeploymentGetResult operationStatus = Arm.GetDeployment(this.ResourceGroupName, deploymentResult.DeploymentName).Result;

                    OperationResult taskResult = GetOpResult(operationStatus);

                    String steps = GetDeploymentOpsStatus(this.ResourceGroupName, deploymentResult.DeploymentName);

                    // Comma-separated fragments of the failure text that contain the lowercase
                    // word "message" are appended to the display message with no separator.
                    var layers = steps.Split(',');

                    foreach (var layer in layers)
                    {
                        if (layer.Contains("message"))
                        {
                            taskResult.ResultDisplayMessage += layer;
                        }
                    }

                    // The full failed-step text goes after a newline in ResultMessage. The record
                    // is then updated before the result is returned.
                    taskResult.ResultMessage = taskResult.ResultMessage + Environment.NewLine + steps;
                    UpdateVMConfigStatus(context, taskResult, this.ResourceGroupName, deploymentResult.DeploymentName);
                    return taskResult;
                }
                catch (Exception ex)
                {
                    // Any failure re-reads the record. If it is missing, a retryable error is
                    // returned with nothing written. Otherwise the record is marked Error and
                    // saved, yet the returned result is still retryable.
                    IVMConfigData v = context.GetVMConfig(this.SubscriptionId, this.VMConfigDataId);

                    string desc = "Error getting deployment info: " + ex.Message;
                    if (v == null)
                    {
                        return OperationResult.GetRetryableError(desc, ex.ToString());
                    }

                    v.CurrentState = ResourceConfigState.Error;
                    v.LastOperationMessage = "Deployment Error. " + desc;
                    v.OperationStatus = ResourceConfigOperationStatus.Error;
                    v.LastConfigUpdatedTime = DateTime.UtcNow;
                    v.LastOperationTime = DateTime.UtcNow;
                    context.SaveChanges();

                    return OperationResult.GetRetryableError(desc, ex.ToString());
                }
            }
        }

        /// <summary>
        /// Maps the result onto the record. Success sets Created and Success. Error sets Error
        /// state and status and uses the display message. Wait sets OperationWaiting without
        /// changing the state. Retryable and unknown statuses only update the message and
        /// timestamps. The record is dereferenced without a null check, so it must exist.
        /// </summary>
        protected void UpdateVMConfigStatus(IVConnectOpsProviderRepository context, OperationResult result, string rgName, string dpName)
        {
            IVMConfigData v = context.GetVMConfig(this.SubscriptionId, this.VMConfigDataId);
            if (result.ResultStatus == OperationResultStatus.Success)
            {
                v.CurrentState = ResourceConfigState.Created;
                v.LastOperationMessage = "Success. " + result.ResultMessage;
                v.OperationStatus = ResourceConfigOperationStatus.Success;
                v.LastConfigUpdatedTime = DateTime.UtcNow;
                v.LastOperationTime = DateTime.UtcNow;
            }
            else if (result.ResultStatus == OperationResultStatus.Error)
            {
                v.CurrentState = ResourceConfigState.Error;
                v.LastOperationMessage = "Deployment Error. " + result.ResultDisplayMessage;
                v.OperationStatus = ResourceConfigOperationStatus.Error;
                v.LastConfigUpdatedTime = DateTime.UtcNow;
                v.LastOperationTime = DateTime.UtcNow;
                v.CurrentState = ResourceConfigState.Error;
            }
#pragma warning disable CS0618 // Type or member is obsolete
            else if (result.ResultStatus == OperationResultStatus.Retryable)
#pragma warning restore CS0618 // Type or member is obsolete
            {
                v.LastOperationMessage = "Deployment Retryable Error. " + result.ResultMessage;
                v.LastConfigUpdatedTime = DateTime.UtcNow;
                v.LastOperationTime = DateTime.UtcNow;
            }
            else if (result.ResultStatus == OperationResultStatus.Wait)
            {
                v.OperationStatus = ResourceConfigOperationStatus.OperationWaiting;
                v.LastOperationMessage = "Deployment Waiting. " + result.ResultMessage;
                v.LastConfigUpdatedTime = DateTime.UtcNow;
                v.LastOperationTime = DateTime.UtcNow;
            }
            else
            {
                v.LastOperationMessage = "Deployment unknown status. " + result.ResultMessage;
                v.LastConfigUpdatedTime = DateTime.UtcNow;
                v.LastOperationTime = DateTime.UtcNow;
            }

            context.SaveChanges();
        }

        /// <summary>
        /// Builds one line per deployment operation whose provisioning state is "Failed" (case
        /// ignored), in the form "Resource:name Status: code Msg: text". Any exception is
        /// swallowed, and the text gathered so far is returned, which may be empty.
        /// </summary>
        protected string GetDeploymentOpsStatus(string rgName, string dpName)
        {
            string msg = "";
            try
            {
                var operationsResult = Arm.GetDeploymentSteps(rgName, dpName).Result;

                var deploymentOperations = operationsResult.Operations;
                var failedProvisions = deploymentOperations.Where(o =>
                   o.Properties.ProvisioningState.Equals("Failed", StringComparison.OrdinalIgnoreCase)).ToList();

                foreach (var provision in failedProvisions)
                {
                    msg += $"Resource:{ provision.Properties.TargetResource?.ResourceName} Status: {provision.Properties.StatusCode} Msg: {provision.Properties.StatusMessage} {Environment.NewLine}";
                }
            }
            catch
            {
            }

            return msg;
        }

        private AzureNetworkInfo GetNetworkDetails(string networkName)
        {
            // Lists networks on a thread-pool task and blocks on the result.
            var foundNetworks = Task.Run(() =>
            {
                return Arm.GetNetworks(null);
            }).Result;

            // The name match is exact and case-sensitive. When nothing matches, null is passed to
            // ConstructNetwork.
            var foundNetwork = foundNetworks.FirstOrDefault(x => x.Name.Equals(networkName));
            var networkDetails = Arm.ConstructNetwork(foundNetwork);

            return networkDetails;
        }

        private AzureNetworkInfo CreateNetwork(string networkName, string vmName)
        {
            Dictionary<string, string> tags = new Dictionary<string, string> { { "displayName", "VirtualNetwork"}, { "associatedVM", vmName }};

            var networkInput = new AzureNetworkInfo
            {
                Name = networkName,
                WAPSubscriptionId = this.SubscriptionId,
                ResourceGroupName = (this.SubscriptionId + "-" + this.Connection.DefaultLocation).Replace(" ", ""),
                AddressSpace = "10.0.0.0/16",
                SubnetName = "Subnet",
                Subnets = "10.0.0.0/24",
            };

            OperationResultOut networkCreationResult = Task.Run(() =>
            {
                return Arm.CreateOrUpdateNetwork(networkInput, this.Connection.DefaultLocation, tags);
            }).Result;

            if(!networkCreationResult.IsSuccess)
            {
                throw new SelbeLixOpError(networkCreationResult.ErrorMessage);
            }

            return new AzureNetworkInfo()
            {
                ResourceGroupName = networkInput.ResourceGroupName,
                Name = networkName,
                SubnetName = networkInput.SubnetName
            };
        }
    }
}
