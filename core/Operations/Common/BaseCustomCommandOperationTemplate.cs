/*
 * Base for templates that run a custom command on one virtual machine. The constructor stores the
 * target, the command and the caller-built steps. GetDeploymentData maps them onto a new
 * deployment record owned by the subscription, keyed by the machine's config id, carrying the
 * serialized template.
 */
using System.Collections.Generic;
using SelbeLix.WAP.Common;

namespace SelbeLix.Operations.Common
{
    /// <summary>
    /// Base for the templates that run a custom command against one machine: the caller builds the
    /// steps; the command's values go with the deployment as its input parameters.
    /// </summary>
    public abstract class BaseCustomCommandOperationTemplate : BaseOperationTemplate
    {
        /// <summary>
        /// Unlike AdminOperationTemplate, this constructor passes nothing to the base constructor.
        /// </summary>
        protected BaseCustomCommandOperationTemplate(string subscriptionId, string userId, int platformConnectionId,
            string connectionType, string deploymentName, string vmName, int vmConfigId, int customCommandId,
            ParameterValues paramsValues, bool isSecureParamsEncrypted, IEnumerable<OperationTemplateItem> operations,
            string templatesSubLookupPath, string operationTemplateFileName)
        {
            SubscriptionId = subscriptionId;
            UserId = userId;
            PlatformConnectionId = platformConnectionId;
            ConnectionType = connectionType;
            DeploymentName = deploymentName;
            VMName = vmName;
            VMConfigId = vmConfigId;
            CustomCommandId = customCommandId;
            // The command's parameter values are kept as CommandParams.
            CommandParams = paramsValues;
            IsSecureParamsEncrypted = isSecureParamsEncrypted;
            // Uses the runtime type, so each derived command template is named after itself.
            Name = GetType().FullName;
            Operations.AddRange(operations);
        }

        public string SubscriptionId { get; set; }
        public string UserId { get; set; }
        public int PlatformConnectionId { get; set; }
        public string ConnectionType { get; set; }
        public string DeploymentName { get; set; }
        public string VMName { get; set; }
        public int VMConfigId { get; set; }
        public int CustomCommandId { get; set; }
        public ParameterValues CommandParams { get; set; }
        public bool IsSecureParamsEncrypted { get; set; }

        public override IDeploymentData GetDeploymentData()
        {
            // ResourceId is the config id as text (42 gives "42"), ResourceName is the machine
            // name, and OwnerId is the subscription id, so the deployment is tied to the
            // subscription rather than only to the user. The status starts at Created.
            return new DeploymentInfo()
            {
                DeploymentName = DeploymentName,
                ResourceId = VMConfigId.ToString(),
                ResourceName = VMName,
                ResourceType = DeploymentInfo.ResourceType_Custom,
                OwnerEmailId = UserId,
                OwnerId = SubscriptionId,
                Status = DeploymentStatus.Created,
                IsSecureParamsEncrypted = IsSecureParamsEncrypted,
                InputParameters = GetInputProperties(),
                OperationTemplateJson = ToString()
            };
        }
    }
}
