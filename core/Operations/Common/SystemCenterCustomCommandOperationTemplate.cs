/*
 * Builds the System Center variant of a custom-command operation template. The shared values go to
 * the base constructor, while the owner name and VM id are kept only on this class. The VM name
 * goes to the base and is also copied into ResourceName. ResourceType is fixed to the
 * automation-account type string.
 */
using System.Collections.Generic;
using SelbeLix.WAP.Common;
using Newtonsoft.Json;

namespace SelbeLix.Operations.Common
{
    public class SystemCenterCustomCommandOperationTemplate : BaseCustomCommandOperationTemplate
    {
        /// <summary>
        /// ownerName comes third and vmId right after vmName, so positional callers must follow
        /// this order rather than the base constructor's.
        /// </summary>
        public SystemCenterCustomCommandOperationTemplate(
            string subscriptionId,
            string userId,
            string ownerName,
            int platformConnectionId,
            string connectionType,
            string deploymentName,
            string vmName,
            string vmId,
            int vmConfigId,
            int customCommandId,
            ParameterValues paramsValues, 
            bool isSecureParamsEncrypted,
            IEnumerable<OperationTemplateItem> operations, 
            string templatesSubLookupPath,
            string operationTemplateFileName
            )
            : base(
                subscriptionId,
                userId,
                platformConnectionId,
                connectionType,
                deploymentName,
                vmName,
                vmConfigId,
                customCommandId,
                paramsValues,
                isSecureParamsEncrypted, 
                operations, 
                templatesSubLookupPath,
                operationTemplateFileName
                )
        {
                OwnerName = ownerName;
                ResourceName = vmName;
                // Every instance starts with this same ResourceType whatever connectionType says,
                // and only the setter can change it afterwards.
                ResourceType = "microsoft.automation/automationaccounts";
                VmId = vmId;
        }

        public string ResourceName { get; set; }
        public string ResourceType { get; set; }
        public string OwnerName { get; set; }

        public string VmId { get; set; }
    }
}
