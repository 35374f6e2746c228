using System.Collections.Generic;
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.DataContracts.ResourceTemplates;

namespace SelbeLix.WAP.VConnect.Api.Operations
{
    /// <summary>
    /// A resource template deployed into a resource group: its values become the deployment's input
    /// parameters, and the group is the deployment's resource, so a second deployment on a busy group
    /// can be refused.
    /// </summary>
    public class ResourceTemplateDeployment : BaseOperationTemplate
    {
        public string SubscriptionId { get; set; }
        public ResourceTemplateManifestV1 ResourceTemplate { get; set; }
        public JsonParameters ParameterValues { get; set; }
        public long ResourceGroupId { get; set; }
        public string ResourceGroupName { get; set; }
        public long ResourceTemplateId { get; set; }
        public string UserEmailId { get; set; }
        public bool IsSecureParamsEncrypted { get; set; }
        public long DeploymentRequestId { get; set; }
        public Dictionary<string, string> UserDetailsParamValues { get; set; }
        public string VMDuration { get; set; }

        public override IDeploymentData GetDeploymentData()
        {
            return new DeploymentInfo
            {
                DeploymentName = Name,
                ResourceId = ResourceGroupName,
                ResourceName = ResourceGroupName,
                ResourceType = DeploymentInfo.ResourceType_ResourceGroup,
                OwnerEmailId = UserEmailId,
                OwnerId = SubscriptionId,
                Status = DeploymentStatus.Created,
                IsSecureParamsEncrypted = IsSecureParamsEncrypted,
                DeploymentRequestId = DeploymentRequestId,
                InputParameters = GetInputProperties(),
                OperationTemplateJson = ToString()
            };
        }
    }
}
