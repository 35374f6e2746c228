using System.Collections.Generic;
using Newtonsoft.Json;
using SelbeLix.WAP.Common;

namespace SelbeLix.Operations.Common
{
    /// <summary>
    /// A service request's stored template: operations on a platform connection whose first step
    /// names the command and the connection in its parameters, and the values the user gave the
    /// command.
    /// </summary>
    public class BaseConnectionOperationTemplate : BaseOperationTemplate
    {
        public const string CommandId = "CommandId";
        public const string ConnectionId = "ConnectionId";

        public BaseConnectionOperationTemplate()
        {
        }

        public BaseConnectionOperationTemplate(string subscriptionId, string userId, int platformConnectionId, string connectionType,
            string deploymentName, IEnumerable<OperationTemplateItem> operations, ParameterValues commandParams, bool isSecureParamsEncrypted,
            string templatesSubLookupPath, string operationTemplateFileName)
        {
            SubscriptionId = subscriptionId;
            UserId = userId;
            PlatformConnectionId = platformConnectionId;
            ConnectionType = connectionType;
            Name = deploymentName;
            Operations.AddRange(operations);
            CommandParams = commandParams;
            IsSecureParamsEncrypted = isSecureParamsEncrypted;
            OperationTemplateFileName = operationTemplateFileName;
        }

        /// <summary>
        /// The stored request's steps, run for the user on the connection once the request is approved.
        /// </summary>
        public BaseConnectionOperationTemplate(string operationsTemplateJson, string userId, string subscriptionId, int platformConnectionId,
            string connectionType, long deploymentRequestId, ParameterValues commandParams, bool isSecureParamsEncrypted)
            : base(operationsTemplateJson)
        {
            UserId = userId;
            SubscriptionId = subscriptionId;
            PlatformConnectionId = platformConnectionId;
            ConnectionType = connectionType;
            DeploymentRequestId = deploymentRequestId;
            CommandParams = commandParams;
            IsSecureParamsEncrypted = isSecureParamsEncrypted;
        }

        public ParameterValues CommandParams { get; set; }
        public string UserId { get; set; }
        public string SubscriptionId { get; set; }
        public int PlatformConnectionId { get; set; }
        public string ConnectionType { get; set; }
        public long DeploymentRequestId { get; set; }
        public bool IsSecureParamsEncrypted { get; set; }
        /// <summary>The container command's script file, when the command is one.</summary>
        public string OperationTemplateFileName { get; set; }

        public override IDeploymentData GetDeploymentData()
        {
            return new DeploymentInfo
            {
                DeploymentName = Name,
                ResourceId = PlatformConnectionId.ToString(),
                ResourceName = ConnectionType,
                ResourceType = DeploymentInfo.ResourceType_Custom,
                OwnerEmailId = UserId,
                OwnerId = SubscriptionId,
                Status = DeploymentStatus.Created,
                IsSecureParamsEncrypted = IsSecureParamsEncrypted,
                DeploymentRequestId = DeploymentRequestId,
                InputParameters = GetInputProperties(),
                OperationTemplateJson = ToString()
            };
        }

        /// <summary>The whole template with the command's values, as the request stores it.</summary>
        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
