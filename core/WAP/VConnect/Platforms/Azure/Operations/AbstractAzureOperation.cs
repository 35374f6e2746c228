/*
 * Shared base for Azure operations that merges a VM's template parameter defaults into the
 * operation inputs and turns ARM deployment responses into OperationResult values. Both
 * response-specific GetOpResult overloads build the same status message and check the HTTP status.
 * When the deployment carries properties, they delegate to the overload taking a
 * DeploymentExtended, which branches on ProvisioningState into a success, a failure or a
 * wait-for-async result.
 */
using Microsoft.Azure;
using Microsoft.Azure.Management.Resources.Models;

using SelbeLix.Operations.Common;
using SelbeLix.WAP.Common;
using ParamVal = SelbeLix.WAP.Common.ParamVal;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using System;

namespace SelbeLix.WAP.VConnect.Platforms.Azure.Operations
{
    public abstract class AbstractAzureOperation : AzureOperationBase
    {
        /// <summary>
        /// Defaults to the runtime type's name, so a subclass reports its own class name unless it
        /// overrides this.
        /// </summary>
        public virtual string OpDescription
        {
            get
            {
                return this.GetType().Name;
            }
        }
        public string UserEmailId { get; set; }
        public string SubscriptionId { get; set; }
        /// <summary>
        /// Defaults to ten minutes and is protected so derived operations can read or change it.
        /// </summary>
        protected TimeSpan scriptTimeout = TimeSpan.FromMinutes(10);
        public AbstractAzureOperation(IVConnectOpsProviderRepositoryFactory repository, JsonParameters inputParameters)
        : base(repository, inputParameters)
        {

        }

        /// <summary>
        /// Input parameters win over template defaults: a template value is added only when no
        /// input parameter has the same name, compared case-insensitively. For example, inputs with
        /// "vmSize" and template defaults "VMSIZE" and "location" yield "vmSize" plus "location".
        /// </summary>
        protected virtual ParameterValues GetParamValues(IVMConfigData v)
        {
            var paramValues = GetInputParamValues();
            var paramDefParameters = ParamDefHelper.GetParamValues(v.TemplateDefParamValuesString);

            foreach (var ikvp in paramDefParameters.Values)
            {
                if (!paramValues.Values.Exists(p => p.Name.Equals(ikvp.Name, StringComparison.OrdinalIgnoreCase)))
                {
                    paramValues.Values.Add(new ParamVal
                    {
                        Name = ikvp.Name,
                        Type = ikvp.Type,
                        Value = ikvp.Value
                    });
                }
            }

            return paramValues;
        }

        public OperationResult GetOpResult(DeploymentGetResult result)
        {
            // Name and Id fall back to empty strings when the response has no deployment, so the
            // message can always be built.
            var  msg = string.Format(
                "DeploymentName: {0}. DeploymentId: {1}. RequestId: {2}. Status: {3}",
                result.Deployment != null ? result.Deployment.Name : "",
                result.Deployment != null ? result.Deployment.Id : "",
                result.RequestId,
                result.StatusCode);

            if (AbstractOperation.IsSuccessStatusCode(result.StatusCode))
            {
                // Properties must be present because the delegated overload reads
                // ProvisioningState and Outputs from them.
                if (result.Deployment != null
                    && result.Deployment.Properties != null)
                {
                    var deployment = result.Deployment;
                    return GetOpResult(msg, result.Deployment);
                }
                else
                {
                    return OperationResult.GetSuccess(
                        "Succeeded with Warning: " + msg + " Warning: No deployment information found.",
                        null);
                }
            }
            else
            {
                return OperationResult.GetCompletedWithError(
                    "Error deploying. " + msg,
                    null,
                    null);
            }
        }

        /// <summary>
        /// Follows the same flow as the DeploymentGetResult overload; only the error message prefix
        /// differs.
        /// </summary>
        public OperationResult GetOpResult(DeploymentOperationsCreateResult result)
        {
            var msg = string.Format(
                "DeploymentName: {0}. DeploymentId: {1}. RequestId: {2}. Status: {3}",
                result.Deployment != null ? result.Deployment.Name : "",
                result.Deployment != null ? result.Deployment.Id : "",
                result.RequestId,
                result.StatusCode);

            if (AbstractOperation.IsSuccessStatusCode(result.StatusCode))
            {
                if (result.Deployment != null
                    && result.Deployment.Properties != null)
                {
                    var deployment = result.Deployment;
                    return GetOpResult(msg, result.Deployment);
                }
                else
                {
                    return OperationResult.GetSuccess(
                        "Succeeded with Warning: " + msg + " Warning: No deployment information found.",
                        null);
                }
            }
            else
            {
                return OperationResult.GetCompletedWithError(
                    "Error: " + msg,
                    null,
                    null);
            }
        }

        public OperationResult GetOpResult(string msg, DeploymentExtended deployment)
        {
            var resultMsg = string.Format(
                "Deployment Output: {0}.",                
                deployment.Properties.Outputs);
            // Outputs are placed under the "ArmDeploymentOutput" key, and this same object goes
            // into the success, failure and in-progress results.
            var result = new JsonParameters
            {
                { "ArmDeploymentOutput", deployment.Properties.Outputs }
            };
            
            // States are compared case-insensitively, and any state other than Succeeded or Failed
            // is treated as still running.
            if (deployment.Properties.ProvisioningState.Equals("Succeeded", StringComparison.OrdinalIgnoreCase))
            {
                return OperationResult.GetSuccessWithResult(
                    "Succeeded: " + msg + " " + resultMsg,
                    result);
            }
            else if (deployment.Properties.ProvisioningState.Equals("Failed", StringComparison.OrdinalIgnoreCase))
            {
                return OperationResult.GetCompletedWithErrorAndResult(
                    "Failed: " + msg,
                    resultMsg,
                    result);
            }
            else
            {
                // Records the deployment identity and current state with a UTC timestamp. This is
                // serialized to JSON as the async payload that accompanies the wait result, along
                // with the fixed value 50 and the outputs.
                var asyncObj = new ArmDeploymentAsyncResult
                {
                    DeploymentId = deployment.Id,
                    DeploymentName = deployment.Name,
                    LastUpdatedTime = DateTime.UtcNow,
                    ProvisioningState = deployment.Properties.ProvisioningState
                };

                var asyncResult = new JsonObject(asyncObj).ToString();
                return OperationResult.GetWaitForAsyc(
                    "In Progress: " + msg + " Async: " + asyncObj.ToString(),
                    asyncResult,
                    50,
                    result);
            }
        }
    }
}
