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
    public class BaseConnectionOperationTemplate : OperationTemplate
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

        public string SubscriptionId { get; set; }
        public string UserId { get; set; }
        public int PlatformConnectionId { get; set; }
        public string ConnectionType { get; set; }
        public bool IsSecureParamsEncrypted { get; set; }
        /// <summary>The container command's script file, when the command is one.</summary>
        public string OperationTemplateFileName { get; set; }
        public ParameterValues CommandParams { get; set; }

        /// <summary>The whole template with the command's values, as the request stores it.</summary>
        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
