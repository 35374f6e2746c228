/*
 * Describes the single-step template for removing an OpenStack VM. Either constructor hands the
 * identifiers to the base template and then calls Init. The deployment name is built from the VM
 * name and config id, and the default operation list holds one mandatory delete step.
 */
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.Platforms.OpenStack.Operations;

namespace SelbeLix.WAP.VConnect.Platforms.OpenStack.CodedOperationTemplates
{
    public class DeleteOpenStackVmTemplate : BaseVMOperationTemplate
    {
        public DeleteOpenStackVmTemplate(string vmName, int vmTemplateId, int platformConnectionId,int vmConfigDataId,string subscriptionId, string userEmailId, string templatesSubLookupPath, string operationTemplateFileName = "OpenStackStandAloneVMDeleteTemplate.json")
            : base(platformConnectionId, subscriptionId,userEmailId, vmName, vmConfigDataId, vmTemplateId, templatesSubLookupPath)
        {
            Init();
        }

        /// <summary>
        /// The trailing bool only selects this overload, in which the seventh argument reaches the
        /// base as operations template JSON instead of a lookup path.
        /// </summary>
        public DeleteOpenStackVmTemplate(string vmName, int vmTemplateId, int platformConnectionId, int vmConfigDataId, string subscriptionId, string userEmailId, string operationsTemplateJson, bool isOperationsTemplateJson)
            : base(platformConnectionId, subscriptionId, userEmailId, vmName, vmConfigDataId, vmTemplateId, operationsTemplateJson)
        {
            Init();
        }

        public override string DeploymentName
        {
            get
            {
                // For VMName "web01" and VMConfigDataId 42 this gives
                // "OpenStack-DeleteVM-web01-42".
                return string.Format("OpenStack-DeleteVM-{0}-{1}", VMName, VMConfigDataId);
            }
        }

        public override IDeploymentData GetDeploymentData()
        {
            return GetBasicDeploymentData();
        }

        protected override void AddDefaultOperationTemplateItems()
        {
            var operationsProviderName = "OpenStackVmOperationsProvider";
            Name = GetType().FullName;
            // The item refers to its operation by short type name and to the provider by the
            // string above, so renaming DeleteOpenStackVmOp changes the stored name.
            var deleteOpItem = new OperationTemplateItem()
            {
                Name = typeof(DeleteOpenStackVmOp).Name,
                Label = "Delete VM",
                Provider = operationsProviderName,
                Type = OperationTemplateItemType.Mandatory
            };
            Operations.Add(deleteOpItem);
        }
    }
}
