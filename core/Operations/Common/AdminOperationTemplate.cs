/*
 * Wraps a caller-supplied list of steps as a deployment owned by an administrator.
 * GetDeploymentData turns it into a new record with no resource id and no subscription owner,
 * carrying the template's own serialized form and its input properties.
 */
using System.Collections.Generic;
using SelbeLix.WAP.Common;

namespace SelbeLix.Operations.Common
{
    /// <summary>
    /// An administrator's operation run as a deployment (a discovery job, an assessment): the caller
    /// builds the steps; the deployment belongs to the administrator and to no subscription.
    /// </summary>
    public class AdminOperationTemplate : BaseOperationTemplate
    {
        public AdminOperationTemplate(string userId, string deploymentName, IEnumerable<OperationTemplateItem> operations,
            ParameterValues paramsValues = null, bool isSecureParamsEncrypted = false,
            string templatesSubLookupPath = null, string operationTemplateFileName = null)
            : base(templatesSubLookupPath, operationTemplateFileName)
        {
            UserId = userId;
            DeploymentName = deploymentName;
            ParamsValues = paramsValues;
            IsSecureParamsEncrypted = isSecureParamsEncrypted;
            // Uses the runtime type, so a derived template is named after itself rather than after
            // this class.
            Name = GetType().FullName;
            // Steps are appended in the order given, after any the base constructor added.
            Operations.AddRange(operations);
        }

        public string UserId { get; set; }
        public string DeploymentName { get; set; }
        public ParameterValues ParamsValues { get; set; }
        public bool IsSecureParamsEncrypted { get; set; }

        public override IDeploymentData GetDeploymentData()
        {
            // OwnerId and ResourceId stay empty because the deployment belongs to no subscription
            // or resource. The deployment name doubles as the resource name, and the status starts
            // at Created.
            return new DeploymentInfo()
            {
                DeploymentName = DeploymentName,
                ResourceId = string.Empty,
                ResourceName = DeploymentName,
                ResourceType = DeploymentInfo.ResourceType_Custom,
                OwnerEmailId = UserId,
                OwnerId = string.Empty,
                Status = DeploymentStatus.Created,
                IsSecureParamsEncrypted = IsSecureParamsEncrypted,
                InputParameters = GetInputProperties(),
                OperationTemplateJson = ToString()
            };
        }
    }
}
