/*
 * Builds the operation plan for deploying a standalone Azure VM. The plan has four provider steps
 * added in a fixed order: create the resource group, validate the ARM template, deploy it, and
 * finalize the VM. The constructors mirror the delete template's. They store the resource group
 * name, the tenant resource group id and the location, then call Init, with the layout read either
 * from a file (AzureStandAloneVMCreateTemplate.json by default) or from a JSON string. The first
 * three steps receive the same three parameters, so they all target one resource group and
 * location.
 */
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.Public.Contracts;
using System;

namespace SelbeLix.WAP.VConnect.Platforms.Azure.CodedOperationTemplates
{
    public class DeployAzureVMTemplate : BaseVMOperationTemplate
    {
        public bool IsCreateResourceGroupPerTenant { get; set; }
        public string ResourceGroupName { get; set; }
        public string Location { get; set; }
        /// <summary>
        /// Passed unchanged to the first three steps as "TenantResourceGroupId".
        /// </summary>
        public long TenantResourceGroupId { get; set; }


        public DeployAzureVMTemplate(string vmName, int vmTemplateId, int platformConnectionId, int vmConfigDataId, 
            string subscriptionId, string userEmailId, string resourceGroupName, long tenantResourceGroupId, 
            string location,
            bool isCreateResourceGroupPerTenant, string templatesSubLookupPath,
            string operationTemplateFileName = "AzureStandAloneVMCreateTemplate.json")
            : base(platformConnectionId, subscriptionId, userEmailId, vmName, vmConfigDataId, 
                  vmTemplateId,templatesSubLookupPath, operationTemplateFileName)
        {
            // All four values are set before Init in both constructors, so they are in place
            // before initialization runs.
            IsCreateResourceGroupPerTenant = isCreateResourceGroupPerTenant;
            ResourceGroupName = resourceGroupName;
            TenantResourceGroupId = tenantResourceGroupId;
            Location = location;

            Init();
        }

        public DeployAzureVMTemplate(string vmName, int vmTemplateId, int platformConnectionId, int vmConfigDataId, 
            string subscriptionId, string userEmailId, string resourceGroupName, long tenantResourceGroupId, 
            string location, 
            bool isCreateResourceGroupPerTenant, string operationsTemplateJson, bool isOperationsTemplateJson)
            : base(platformConnectionId, subscriptionId, userEmailId, vmName, vmConfigDataId, 
                  vmTemplateId, operationsTemplateJson)
            
        {
            
            IsCreateResourceGroupPerTenant = isCreateResourceGroupPerTenant;
            ResourceGroupName = resourceGroupName;
            TenantResourceGroupId = tenantResourceGroupId;
            Location = location;
            Init();
        }
   

        public override string DeploymentName
        {
            get
            {
                // For example, VMName "web01" with VMConfigDataId 42 gives
                // "Azure-DeployVM-web01-42", which differs from the delete template's name for the
                // same VM.
                return $"Azure-DeployVM-{VMName}-{VMConfigDataId}";
            }
        }

        public override IDeploymentData GetDeploymentData()
        {
            return GetBasicDeploymentData();
        }

        protected override void AddDefaultOperationTemplateItems()
        {
            var providerName = "AzureOperationsProvider";
            // The plan takes this class's full type name.
            Name = GetType().FullName;

            // The resource group step comes first so that the group exists before the template is
            // validated and deployed into it; CreateAzureResourceGroupOp also succeeds when the
            // group already exists with a matching location.
            var createARMTemplate = new OperationTemplateItem()
            {
                Name = typeof(Operations.CreateAzureResourceGroupOp).Name,
                Label = "Create Resource Group",
                Provider = providerName,
                Type = OperationTemplateItemType.Operation,
                MaxRetryAttempts = 1

            };
            // Steps take parameters by key, so these three keys are repeated for each step that
            // needs them rather than shared.
            createARMTemplate.Params.Add("ResourceGroupName", ResourceGroupName);
            createARMTemplate.Params.Add("TenantResourceGroupId",TenantResourceGroupId);
            createARMTemplate.Params.Add("Location", Location);
            Operations.Add(createARMTemplate);

            // Validation runs before deployment, so a template the validation step rejects can
            // stop the plan before any deployment is attempted.
            var azureArmTemplate = new OperationTemplateItem()
            {
                Name = typeof(Operations.ValidateArmTemplateOp).Name,
                Label = "Validate Arm Template",
                Provider = providerName,
                Type = OperationTemplateItemType.Operation,
                MaxRetryAttempts = 1
            };
            azureArmTemplate.Params.Add("ResourceGroupName", ResourceGroupName);
            azureArmTemplate.Params.Add("TenantResourceGroupId", TenantResourceGroupId);
            azureArmTemplate.Params.Add("Location", Location);
            Operations.Add(azureArmTemplate);


            // Deployment receives the same resource group, tenant id and location as the two
            // earlier steps, keeping all of them on one target group.
            var armTemplateDeployment = new OperationTemplateItem()
            {
                Name = typeof(Operations.DeployArmTemplateOp).Name,
                Label = "Deploy Arm Template",
                Provider = providerName,
                Type = OperationTemplateItemType.Operation,
                MaxRetryAttempts = 1

            };
            armTemplateDeployment.Params.Add("ResourceGroupName", ResourceGroupName);
            armTemplateDeployment.Params.Add("TenantResourceGroupId", TenantResourceGroupId);
            armTemplateDeployment.Params.Add("Location", Location);
            Operations.Add(armTemplateDeployment);

            // The finalize step is the only one that allows two attempts; every earlier step here
            // allows one.
            var finishOp = new OperationTemplateItem()
            {
                Name = typeof(Operations.FinishCreateArmVmOp).Name,
                Label = "Finalize VM Creation",
                Provider = providerName,
                Type = OperationTemplateItemType.Operation,
                MaxRetryAttempts = 2
            };           
            // No parameters are added to the finish step in this class.
            Operations.Add(finishOp);

        }
    }
}
