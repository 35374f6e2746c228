/*
 * Holds SecurityGroupDetails, the object cached as JSON on a connection. It also holds a
 * validation-only operation for a general template. That operation builds parameters from
 * ArmTemplateJson, asks Azure to validate the deployment in ResourceGroupName under
 * DeploymentName, and returns a completed-with-error or success result. Unlike
 * ValidateArmTemplateOp, it updates no VM record and catches no exceptions.
 */
using SelbeLix.Operations.Common;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Platforms.Azure.Operations;
using SelbeLix.WAP.VConnect.Public.Contracts;
using Microsoft.Azure.Management.Resources.Models;
using Newtonsoft.Json;
using System;


namespace SelbeLix.WAP.VConnect.Platforms.Azure.Operations
{
    /// <summary>
    /// Serialised by ValidateArmTemplateOp into the connection's "AzureSecurityGroup" property and
    /// read back on later validations, so existing groups are reused.
    /// </summary>
    public class SecurityGroupDetails
    {
        public string SecurityGroupId { get; set; }
        public string SecurityGroupName { get; set; }
        public string ResourceGuid { get; set; }
    }

    public class ValidateGeneralArmTemplateOp : GeneralArmTemplateDeploymentOp
    {
        public override string OpDescription { get { return "ValidateGeneralArmTemplateOp"; } }

        public ValidateGeneralArmTemplateOp(IVConnectOpsProviderRepositoryFactory repository,
                                    JsonParameters inputParameters)
            : base(repository, inputParameters)
        {

        }

        public override OperationResult Execute()
        {
            return this.ValidateOnly();
        }

        public OperationResult ValidateOnly()
        {
            using (var context = this.RepositoryFactory.Create()) //NOTE: IT's VERY IMPORTANT TO DISPOSE THIS REPOSITORY
            {
                string templateParams = GetParametersJson(this.ArmTemplateJson);
                var validationResult = Arm.ValidateTemplateDeploymentJson(this.ArmTemplateJson,
                                            templateParams, this.ResourceGroupName, this.DeploymentName).Result;

                if (!validationResult.IsValid)
                {
                    // Same error text as ValidateArmTemplateOp builds: empty fields when no error
                    // object is returned, and details appended with no separator.
                    string errorDetails = $" Target:'{validationResult.Error?.Target}'. Code: '{validationResult.Error?.Code}'.  Message: '{validationResult.Error?.Message}'. ";
                    if (validationResult.Error?.Details != null)
                    {
                        foreach (var c in validationResult.Error.Details)
                        {
                            errorDetails += c;
                        }
                    }

                    string msg = String.Format("Validation Failed. Status: '{0}'. ERROR: {1}. RequestID: '{2}'.", 
                                    validationResult.StatusCode, errorDetails, validationResult.RequestId);


                    EventLogLogger.LogWarning(msg);
                    // Returned directly without touching any VM configuration record.
                    return OperationResult.GetCompletedWithError(msg, errorDetails);

                }

                // Placeholder {2} is the status and {1} the request id, matching the success text
                // of ValidateArmTemplateOp.
                string success = string.Format("{0} Status: '{2}'. RequestID: '{1}'.", "Validation Successful.", validationResult.RequestId, validationResult.StatusCode);

                EventLogLogger.LogInfo(success);
                return OperationResult.GetSuccess(success);
            }
        }
    }
}
