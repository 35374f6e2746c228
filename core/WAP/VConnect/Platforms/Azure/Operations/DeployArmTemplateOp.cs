/*
 * Submits an ARM template deployment for one stored VM configuration and records the outcome.
 * Execute loads the configuration and its template definition, then finds the template file on
 * disk. It reads the security group name from the subscription connection's custom properties and
 * builds the parameters JSON from the template and VM settings. The deployment is sent through the
 * Arm client and waited on synchronously, then its result is written back to the configuration.
 * Any exception goes to FinishCreateArmVmOp.OnError, which marks the configuration failed and
 * returns a non-retryable error.
 */
using SelbeLix.Operations.Common;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.Persistence.Sql.Repositories;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using Microsoft.Azure;
using Microsoft.Azure.Management.Resources.Models;
using Microsoft.Rest.Azure;
using Newtonsoft.Json;
using System;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Security.Permissions;
using System.Security;
using System.IO;

namespace SelbeLix.WAP.VConnect.Platforms.Azure.Operations
{
    public class DeployArmTemplateOp : ArmTemplateDeploymentBase
    {
        #region Properties

        public override string OpDescription => "DeployArmTemplateOp";

        #endregion

        #region Constructor

        public DeployArmTemplateOp(IVConnectOpsProviderRepositoryFactory repository, JsonParameters inputParameters)
            : base(repository, inputParameters)
        {
        }

        #endregion

        #region Other Methods

        public override OperationResult Execute()
        {
            using (var context = RepositoryFactory.Create())
            {
                // Declared outside the try so the catch can pass whatever was loaded; it stays
                // null if GetVMConfig throws, and OnError accepts null.
                IVMConfigData vmConfig = null;

                try
                {
                    vmConfig = context.GetVMConfig(SubscriptionId, VMConfigDataId);
                    // VMTemplateId.Value throws when the configuration has no template id, and the
                    // catch reports that as a failure.
                    var vmTemplateDefData = context.GetVMTemplateDef(vmConfig.VMTemplateId.Value);
                    string templatePath = GetTemplatePath(vmTemplateDefData.Name);
                    ISubscriptionConnectionsData subscriptionConnectionsData = context.GetSubscriptionConnectionData(SubscriptionId, Connection.ConnectionId, Connection.ConnectionType);
                    // A missing template file ends the operation with a completed-with-error
                    // result and leaves the VM configuration's state unchanged.
                    if (templatePath == null)
                    {
                        string errMsg = "Arm Template file not found: " + ArmTemplateFileName;
                        return OperationResult.GetCompletedWithError(errMsg);
                    }

                    var templateJson = File.ReadAllText(templatePath);
                    var property = subscriptionConnectionsData.GetCustomProperty("AzureSecurityGroup");
                    // The property holds JSON; an absent or empty value stops the operation before
                    // any deployment is attempted.
                    if (string.IsNullOrEmpty(property))
                    {
                        return OperationResult.GetCompletedWithError("Error occurred while fetching security group details");
                    }
                    var securitygroupdetails = JsonConvert.DeserializeObject<SecurityGroupDetails>(property);
                    var parametersJson = GetParametersJson(templateJson, vmConfig, securitygroupdetails.SecurityGroupName);

                    // .Result blocks until the request finishes, and a failure surfaces as an
                    // AggregateException whose message the catch reports.
                    var createResult = Arm.CreateTemplateDeploymentJson(templateJson, parametersJson, ResourceGroupName, DeploymentName).Result;

                    // Success
                    string msg = $"{"Successfully submited deployment"} RequestIDd:{createResult.RequestId},Status:{createResult.StatusCode},DeploymentId:{createResult.Deployment.Id}," +
                        $"DeploymentName:{createResult.Deployment.Name}";

                    EventLogLogger.LogInfo("Status: Deployed Arm Template.: {0}{1}", Environment.NewLine, msg);
                    OperationResult result = GetOpResult(createResult);
                    // Saves the outcome to the VM configuration under this resource group and
                    // deployment name before it is returned.
                    UpdateVMConfigStatus(context, result, ResourceGroupName, DeploymentName);

                    return result;
                }
                catch (Exception ex)
                {
                    string opMessage = "Exception: " + ex.Message;

                    return FinishCreateArmVmOp.OnError(OpDescription, context, vmConfig,
                        opMessage, ex.ToString(), false);
                }
            }
        }
        #endregion
    }
}
