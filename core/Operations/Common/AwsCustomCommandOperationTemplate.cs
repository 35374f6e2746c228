/*
 * Extends the base custom-command template with one extra value, a VM id, which is appended as the
 * last constructor argument and kept in a settable property.
 */
using System.Collections.Generic;
using SelbeLix.WAP.Common;

namespace SelbeLix.Operations.Common
{
    /// <summary>
    /// Adds the EC2 instance id to the base template (the last argument, as the AWS provider passes it).
    /// </summary>
    public class AwsCustomCommandOperationTemplate : BaseCustomCommandOperationTemplate
    {
        /// <summary>
        /// Every argument except the last is passed to the base constructor unchanged and in the
        /// same order; only vmId is handled here.
        /// </summary>
        public AwsCustomCommandOperationTemplate(string subscriptionId, string userId, int platformConnectionId,
            string connectionType, string deploymentName, string vmName, int vmConfigId, int customCommandId,
            ParameterValues paramsValues, bool isSecureParamsEncrypted, IEnumerable<OperationTemplateItem> operations,
            string templatesSubLookupPath, string operationTemplateFileName, string vmId)
            : base(subscriptionId, userId, platformConnectionId, connectionType, deploymentName, vmName, vmConfigId,
                customCommandId, paramsValues, isSecureParamsEncrypted, operations, templatesSubLookupPath, operationTemplateFileName)
        {
            VmId = vmId;
        }

        /// <summary>
        /// The setter is public, so the id can be replaced after construction.
        /// </summary>
        public string VmId { get; set; }
    }
}
