/*
 * Describes the three-step template for creating an OpenStack VM. Construction mirrors the delete
 * template: identifiers go to the base constructor, then Init runs. The default operation list is
 * built in a fixed order (tenant creation, VM deployment, then finalization), all mandatory and
 * under the same provider name string. The deployment name combines the VM name and config id.
 */
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.Platforms.OpenStack.Operations;

namespace SelbeLix.WAP.VConnect.Platforms.OpenStack.CodedOperationTemplates
{
    public class DeployOpenStackVmTemplate : BaseVMOperationTemplate
    {
        public DeployOpenStackVmTemplate(string vmName, int vmTemplateId, int platformConnectionId, int vmConfigDataId, string subscriptionId, string userEmailId, string templatesSubLookupPath, string operationTemplateFileName = "OpenStackStandAloneVMCreateTemplate.json")
            : base(platformConnectionId, subscriptionId,userEmailId, vmName, vmConfigDataId, vmTemplateId, templatesSubLookupPath)
        {
            Init();
        }

        /// <summary>
        /// The bool parameter only picks this overload; the seventh argument is handed to the base
        /// as operations template JSON.
        /// </summary>
        public DeployOpenStackVmTemplate(string vmName, int vmTemplateId, int platformConnectionId, int vmConfigDataId, string subscriptionId, string userEmailId, string operationsTemplateJson, bool isOperationsTemplateJson)
            : base(platformConnectionId, subscriptionId, userEmailId, vmName, vmConfigDataId, vmTemplateId, operationsTemplateJson)
        {
            Init();
        }

        public override string DeploymentName
        {
            get
            {
                // For VMName "app1" and VMConfigDataId 7 the result is
                // "OpenStack-DeployVM-app1-7".
                return string.Format("OpenStack-DeployVM-{0}-{1}", VMName, VMConfigDataId);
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
            // Operations keeps the items in the order they are added: tenant, deploy, finalize.
            // Each item names its operation by its short type name.
            var prvNwOpItem = new OperationTemplateItem()
            {
                Name = typeof(CreateTenantOpenStackVmOp).Name,
                Label = "Create Tenant in OpenStack",
                    Provider = operationsProviderName,
                    Type = OperationTemplateItemType.Mandatory,
                    MaxRetryAttempts = 1
            };
            Operations.Add(prvNwOpItem);
            //deploy operation
            var deployOpItem = new OperationTemplateItem()
                {
                    Name = typeof(DeployOpenStackVmOp).Name,
                    Label = "Deploy OpenStack VM template",
                    Provider = operationsProviderName,
                    Type = OperationTemplateItemType.Mandatory,
                    MaxRetryAttempts = 1
                };
            Operations.Add(deployOpItem);
            // Finalization allows two retry attempts, where the two earlier steps allow one each.
            var finOpItem = new OperationTemplateItem()
            {
                Name = typeof(FinishCreateOpenStackVmOp).Name,
                Label = "Finalize VM Creation",
                Provider = operationsProviderName,
                Type = OperationTemplateItemType.Mandatory,
                MaxRetryAttempts = 2
            };
            Operations.Add(finOpItem);
        }
    }
}
