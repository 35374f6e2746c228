/*
 * Describes creating a tenant VM on SpfVmCloud as an ordered four-step operation template. The
 * constructors pass the VM identifiers and either a template file or inline JSON to the VM base
 * class, then call Init. The default item list names, in order, a tenant role creation, the VM
 * deployment, a subnet attachment and a finalize step, all run by the same operations provider.
 */
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.Platforms.SpfVmCloud.Operations;

namespace SelbeLix.WAP.VConnect.Platforms.SpfVmCloud.CodedOperationTemplates
{
    public class DeploySpfVmTemplate : BaseVMOperationTemplate
    {
        /// <summary>
        /// Uses the create template file name unless the caller names another file under
        /// templatesSubLookupPath.
        /// </summary>
        public DeploySpfVmTemplate(string vmName, int vmTemplateId, int platformConnectionId, int vmConfigDataId, string subscriptionId, string userEmailId, string templatesSubLookupPath, string operationTemplateFileName = "SpfStandAloneVMCreateTemplate.json") : base(platformConnectionId, subscriptionId, userEmailId, vmName, vmConfigDataId, vmTemplateId, templatesSubLookupPath, operationTemplateFileName) { Init(); }
        public DeploySpfVmTemplate(string vmName, int vmTemplateId, int platformConnectionId, int vmConfigDataId, string subscriptionId, string userEmailId, string operationTemplateJson, bool isOperationTemplateJson) : base(platformConnectionId, subscriptionId, userEmailId, vmName, vmConfigDataId, vmTemplateId, operationTemplateJson) { Init(); }

        public override string DeploymentName { get { return $"SpfVmCloud-DeployVM-{VMName}-{VMConfigDataId}"; } }

        public override IDeploymentData GetDeploymentData()
        {
            return GetBasicDeploymentData();
        }

        protected override void AddDefaultOperationTemplateItems()
        {
            var opsProviderName = "SpfVmCloudOperationsProvider";
            // GetType() returns the runtime type, so a subclass would record its own full name
            // here rather than this class's.
            Name = GetType().FullName;

            // Items are added in sequence, so the list holds the steps in the order written below.
            // Each item sets MaxRetryAttempts to 1 except the finalize step, which sets it to 2.
            var op1 = new OperationTemplateItem()
            {
                Name = typeof(CreateTenantSpfVmOp).Name,
                Label = "Create Tenant Role",
                Provider = opsProviderName,
                Type = OperationTemplateItemType.Operation,
                MaxRetryAttempts = 1,
            };
            Operations.Add(op1);
            
            var op2 = new OperationTemplateItem()
            {
                Name = typeof(DeploySpfVmOp).Name,
                Label = "Deploy Spf Vm Template",
                Provider = opsProviderName,
                Type = OperationTemplateItemType.Operation,
                MaxRetryAttempts = 1,
            };
            Operations.Add(op2);

            var op3 = new OperationTemplateItem()
            {
                Name = typeof(AttachVmSubnetOp).Name,
                Label = "Attaching subnet to created VM",
                Provider = opsProviderName,
                Type = OperationTemplateItemType.Operation,
                MaxRetryAttempts = 1,
            };
            Operations.Add(op3);
            
            var op4 = new OperationTemplateItem()
            {
                Name = typeof(FinishCreateSpfVmOp).Name,
                Label = "Finalize VM Creation",
                Provider = opsProviderName,
                Type = OperationTemplateItemType.Operation,
                MaxRetryAttempts = 2, 
            };
            Operations.Add(op4);
        }
    }
}
