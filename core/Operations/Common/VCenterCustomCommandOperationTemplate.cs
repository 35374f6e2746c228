/*
 * Builds the vCenter variant of a custom-command operation template. The shared values go to the
 * base constructor unchanged. Four vCenter placement values (VM id, resource pool, folder and root
 * folder path) are kept only as settable properties on this class.
 */
using System.Collections.Generic;
using SelbeLix.WAP.Common;
using Newtonsoft.Json;

namespace SelbeLix.Operations.Common
{
    public class VCenterCustomCommandOperationTemplate : BaseCustomCommandOperationTemplate
    {
        /// <summary>
        /// The four vCenter-only parameters come after operationTemplateFileName, while the System
        /// Center template puts ownerName and vmId among the shared ones, so positional calls to
        /// the two constructors are not interchangeable.
        /// </summary>
        public VCenterCustomCommandOperationTemplate(
            string subscriptionId,
            string userId,
            int platformConnectionId,
            string connectionType,
            string deploymentName,
            string vmName,
            int vmConfigId,
            int customCommandId,
            ParameterValues paramsValues,
            bool isSecureParamsEncrypted,
            IEnumerable<OperationTemplateItem> operations,
            string templatesSubLookupPath,
            string operationTemplateFileName,

            string vmId,
            string resourcePoolName,
            string folderName,
            string rootFolderPath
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
                VMId = vmId;
                ResourcePoolName = resourcePoolName;
                FolderName = folderName;
                RootFolderPath = rootFolderPath;
        }

        /// <summary>
        /// This property is spelled VMId here but VmId on the System Center template.
        /// </summary>
        public string VMId { get; set; }
        public string ResourcePoolName { get; set; }
        public string FolderName { get; set; }
        public string RootFolderPath { get; set; }
    }
}
