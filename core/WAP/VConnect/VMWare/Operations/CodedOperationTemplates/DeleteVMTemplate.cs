/*
 * Builds the operation template for deleting a standalone VM on a vSphere connection. It has two
 * coded steps: a VM delete step, then a resource-config update step keyed with a message id. Both
 * constructors pass -1 in the VM template id slot of the base and then call Init.
 */
using System;
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.Common.Operations;

namespace SelbeLix.WAP.VConnect.VMWare.Operations.CodedOperationTemplates
{
    public class DeleteVMTemplate : BaseVMOperationTemplate
    {
        /// <summary>
        /// Reads the template from a JSON file found under templatesSubLookupPath. By default that
        /// is the standalone delete template file.
        /// </summary>
        public DeleteVMTemplate(string vmName, int vSphereConnectionId,
            int vmConfigDataId, string subscriptionId, string userEmailId, string templatesSubLookupPath, string operationTemplateFileName = "VCenterStandAloneVMDeleteTemplate.json")
            : base(vSphereConnectionId, subscriptionId, userEmailId, vmName, vmConfigDataId, -1, templatesSubLookupPath, operationTemplateFileName)
        {
            Init();
        }

        /// <summary>
        /// Takes the template as a JSON string instead; isOperationsTemplateJson is not read and
        /// only keeps this signature apart from the file-path overload.
        /// </summary>
        public DeleteVMTemplate(string vmName, int vSphereConnectionId,
            int vmConfigDataId, string subscriptionId, string userEmailId, string operationsTemplateJson, bool isOperationsTemplateJson)
            : base(vSphereConnectionId, subscriptionId, userEmailId, vmName, vmConfigDataId, -1, operationsTemplateJson)
        {
            Init();
        }

        public int VSphereConnectionId => PlatformConnectionId;

        public override string DeploymentName
        {
            // Example: VMName "web01" with VMConfigDataId 42 gives "Delete web01-42".
            get { return string.Format(@"Delete {0}-{1}", VMName, VMConfigDataId); }
        }

        public override IDeploymentData GetDeploymentData()
        {
            var deploymentData = GetBasicDeploymentData();

            return deploymentData;
        }

        protected override void AddDefaultOperationTemplateItems()
        {
            // Name, not FullName, yields the short type name; every item built below gets it as
            // its Provider.
            var opsProviderTypeFullName = typeof(VConnectOperationsProvider).Name;

            this.Name = typeof(DeleteVMTemplate).FullName;

            var deleteVMOpTI = new OperationTemplateItem
            {
                Name = typeof(DeleteVMOp).Name,
                Label = CAConstants.OperationDescription_DeleteVM,
                Provider = opsProviderTypeFullName,
                Type = OperationTemplateItemType.Coded
            };
            // Items are appended to Operations in order: the delete step first, then the status
            // update.
            Operations.Add(deleteVMOpTI);

            var updateResourceConfigOp_Deployed_TI = new OperationTemplateItem
            {
                Name = typeof(UpdateResourceConfigOp).Name,
                Label = CAConstants.OperationDescription_SuccessAndFinishUp,
                Provider = opsProviderTypeFullName,
                Type = OperationTemplateItemType.Coded
            };
            // The update step carries CAConstants.Msg_103 under the update-id key, while the
            // deploy template's update step uses Msg_105.
            updateResourceConfigOp_Deployed_TI.Params.Add(CAConstants.OP_ParamKey_UpdateId, CAConstants.Msg_103);
            Operations.Add(updateResourceConfigOp_Deployed_TI);
        }
    }
}
