/*
 * Builds the operation plan for deleting a standalone Azure VM, which has a single step run by the
 * Azure operations provider. Each constructor hands the VM and connection identifiers to
 * BaseVMOperationTemplate, stores the resource-group settings and then calls Init. The first
 * constructor reads the plan layout from a file under a lookup path,
 * AzureStandAloneVMDeleteTemplate.json unless another name is given. The second takes the plan as
 * a JSON string. AddDefaultOperationTemplateItems contributes one DeleteArmVMOp item, and its only
 * parameter is the resource group name.
 */
using SelbeLix.Operations.Common;
using System;
using SelbeLix.WAP.VConnect.Public.Contracts;

namespace  SelbeLix.WAP.VConnect.Platforms.Azure.CodedOperationTemplates
{
    public class DeleteAzureVMTemplate : BaseVMOperationTemplate
    {
        public bool IsCreateResourceGroupPerTenant { get; set; }
        public string ResourceGroupName { get; set; }

       

        public DeleteAzureVMTemplate(string vmName, int vmTemplateId, int platformConnectionId, int vmConfigDataId, 
            string subscriptionId, string userEmailId,   
            string resourceGroupName, bool isCreateResourceGroupPerTenant, string templatesSubLookupPath,
            string operationTemplateFileName = "AzureStandAloneVMDeleteTemplate.json")
            : base(platformConnectionId, subscriptionId, userEmailId, vmName, vmConfigDataId, 
                  vmTemplateId, templatesSubLookupPath, operationTemplateFileName)
        {
            // Both constructors set these properties before calling Init, so the values are in
            // place before initialization runs.
            IsCreateResourceGroupPerTenant = isCreateResourceGroupPerTenant;
            ResourceGroupName = resourceGroupName;


            Init();
        }

        public DeleteAzureVMTemplate(string vmName, int vmTemplateId, int platformConnectionId, int vmConfigDataId, 
            string subscriptionId, string userEmailId, 
            string resourceGroupName, bool isCreateResourceGroupPerTenant, string operationsTemplateJson,bool isOperationsTemplateJson)
           : base(platformConnectionId, subscriptionId, userEmailId, vmName, vmConfigDataId, 
                 vmTemplateId, operationsTemplateJson)

        {
            IsCreateResourceGroupPerTenant = isCreateResourceGroupPerTenant;
            ResourceGroupName = resourceGroupName;

            Init();
        }

        public override string DeploymentName
        {
            get
            {
                // The config data id is appended so that deleting the same VM name under different
                // configs gives different names; for example, VMName "web01" with VMConfigDataId
                // 42 gives "Azure-DeleteVM-web01-42".
                return $"Azure-DeleteVM-{VMName}-{VMConfigDataId}";
            }            
        }

        public override IDeploymentData GetDeploymentData()
        {
            return GetBasicDeploymentData();            
        }

        protected override void AddDefaultOperationTemplateItems()
        {
            var providerName = "AzureOperationsProvider";
            // The plan is named after this class's full namespace-qualified type name, not after
            // the VM.
            Name = GetType().FullName;
           
            // The step names its operation by the short class name only, here "DeleteArmVMOp", and
            // names the provider by the string above.
            var deleteArmVmemplate = new OperationTemplateItem()
            {
                Name = typeof(Operations.DeleteArmVMOp).Name,
                Label = "Delete VM",
                Provider = providerName,
                Type = OperationTemplateItemType.Operation
            };
            // ResourceGroupName is the only parameter the delete step receives from this class.
            deleteArmVmemplate.Params.Add("ResourceGroupName", ResourceGroupName);
            Operations.Add(deleteArmVmemplate);


        }
    }
}
