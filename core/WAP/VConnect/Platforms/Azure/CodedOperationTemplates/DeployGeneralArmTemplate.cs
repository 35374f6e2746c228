/*
 * Builds an operation plan that deploys an arbitrary ARM template JSON into a resource group. The
 * plan creates the group, validates the template, deploys it and, only when the template declares
 * a virtual machine, syncs the created VMs. The constructors store the connection, owner, target
 * group and template data, then call Init; one reads the layout from a file
 * (GeneralArmDeploymentTemplate.json by default) and the other from a JSON string. Each step gets
 * its own JsonParameters seeded from ArmParameters, with the group, tenant id and location added
 * on top. GetBasicDeploymentData turns the plan into a "Custom" deployment record owned by the
 * subscription.
 */
using SelbeLix.Operations.Common;
using System;
using System.Linq;

namespace SelbeLix.WAP.VConnect.Platforms.Azure.CodedOperationTemplates
{
    public class DeployGeneralArmTemplate : BaseOperationTemplate
    {
        /// <summary>
        /// This holds the raw ARM template text. It is parsed in AddDefaultOperationTemplateItems
        /// and also passed as the "ArmTemplateJson" parameter to the validate and deploy steps.
        /// </summary>
        private readonly string _armTemplateJson;
        public bool IsCreateResourceGroupPerTenant { get; set; }
        /// <summary>
        /// These are the caller's template parameters; every step starts from a new JsonParameters
        /// built from them.
        /// </summary>
        public JsonParameters ArmParameters { get; set; }
        public string ResourceGroupName { get; set; }
        public long TenantResourceGroupId { get; set; }
        public string Location { get; set; }
        public int PlatformConnectionId  { get; set; }
        public string UserEmailId{ get; set; }
        public string SubscriptionId { get; set; }
        /// <summary>
        /// Unlike the VM and network templates, the deployment name here is supplied by the caller
        /// rather than computed.
        /// </summary>
        public string DeploymentName { get; set; }

        public DeployGeneralArmTemplate(int platformConnectionId, string subscriptionId, string userEmailId,string resourceGroupName, long tenantResourceGroupId, string location, bool isCreateResourceGroupPerTenant, 
            string deploymentName,
            string armTemplateJson,
            JsonParameters armParameters,
            string templatesSubLookupPath,
            string operationTemplateFileName = "GeneralArmDeploymentTemplate.json")
            : base(templatesSubLookupPath, operationTemplateFileName)
        {
            // _armTemplateJson is set before Init in both constructors because
            // AddDefaultOperationTemplateItems parses it and passes it on.
            _armTemplateJson = armTemplateJson;
            PlatformConnectionId = platformConnectionId;
            SubscriptionId = subscriptionId;
            UserEmailId = userEmailId;
            IsCreateResourceGroupPerTenant = isCreateResourceGroupPerTenant;            
            DeploymentName = deploymentName;
            ArmParameters = armParameters;
            ResourceGroupName = resourceGroupName;
            TenantResourceGroupId = tenantResourceGroupId;
            Location = location;
            Init();
        }
        public DeployGeneralArmTemplate(int platformConnectionId, string subscriptionId, string userEmailId, string resourceGroupName, long tenantResourceGroupId, string location, 
            bool isCreateResourceGroupPerTenant,
            string deploymentName,
            string armTemplateJson,
            JsonParameters armParameters,
            string operationsTemplateJson, bool isOperationsTemplateJson)
            : base(operationsTemplateJson)
        {
            _armTemplateJson = armTemplateJson;
            PlatformConnectionId = platformConnectionId;
            SubscriptionId = subscriptionId;
            UserEmailId = userEmailId;
            IsCreateResourceGroupPerTenant = isCreateResourceGroupPerTenant;
            DeploymentName = deploymentName;
            ArmParameters = armParameters;
            ResourceGroupName = resourceGroupName;
            TenantResourceGroupId = tenantResourceGroupId;
            Location = location;
            Init();
        }


        public override IDeploymentData GetDeploymentData()
        {
            return GetBasicDeploymentData();
        }

        /// <summary>
        /// Builds the record for a deployment that is not tied to one resource. ResourceId is "0",
        /// ResourceName is empty and ResourceType is "Custom". The subscription id goes in as the
        /// owner id and the user's email as the owner email.
        /// </summary>
        protected IDeploymentData GetBasicDeploymentData()
        {
            // The input properties and the serialized form of this template are captured when the
            // record is built, so later changes to the template are not reflected in it.
            var inputParameters = this.GetInputProperties();            
            string deploymentTemplateJson = this.ToString();
            return new DeploymentInfo
            {
                DeploymentName = this.DeploymentName,                
                ResourceId = "0",
                ResourceName = "",
                ResourceType = "Custom",
                OwnerEmailId = this.UserEmailId,
                OwnerId = this.SubscriptionId,
                Status = DeploymentStatus.InProgress,
                InputParameters = inputParameters,
                OperationTemplateJson = deploymentTemplateJson
            };

        }


        protected override void AddDefaultOperationTemplateItems()
        {
            var providerName = "AzureOperationsProvider";
            // The plan takes this class's full type name.
            Name = GetType().FullName;

            // Group creation runs first, so the validate and deploy steps that follow target a
            // group that exists.
            var genericArmCreateRGTemplate = new OperationTemplateItem()
            {
                Name = typeof(Operations.GeneralCreateAzureResourceGroupOp).Name,
                Label = "General Create Resource Group",
                Provider = providerName,
                Type = OperationTemplateItemType.Operation,
                MaxRetryAttempts = 1,
                Params = new JsonParameters(ArmParameters)

            };
            // Plain Add is used here for all three keys, while the validate and deploy steps use
            // AddOrUpdate for ResourceGroupName and Location.
            genericArmCreateRGTemplate.Params.Add("ResourceGroupName", ResourceGroupName);
            genericArmCreateRGTemplate.Params.Add("TenantResourceGroupId", TenantResourceGroupId);
            genericArmCreateRGTemplate.Params.Add("Location", Location);
            Operations.Add(genericArmCreateRGTemplate);

            var validateGeneralArmTemplate = new OperationTemplateItem()
            {
                Name = typeof(Operations.ValidateGeneralArmTemplateOp).Name,
                Label = "Validate Arm Template",
                Provider = providerName,
                Type = OperationTemplateItemType.Operation,
                MaxRetryAttempts = 1,
                Params = new JsonParameters(ArmParameters)
            };
            // AddOrUpdate is used for the group, location and template keys, so same-named entries
            // coming from ArmParameters do not block these values; TenantResourceGroupId still
            // uses Add.
            validateGeneralArmTemplate.Params.AddOrUpdate("ResourceGroupName", ResourceGroupName);
            validateGeneralArmTemplate.Params.Add("TenantResourceGroupId", TenantResourceGroupId);
            validateGeneralArmTemplate.Params.AddOrUpdate("Location", Location);
            // The validate step receives the full template text under "ArmTemplateJson", and the
            // deploy step receives the same text.
            validateGeneralArmTemplate.Params.AddOrUpdate("ArmTemplateJson", _armTemplateJson);
            Operations.Add(validateGeneralArmTemplate);


            // Deployment follows validation and uses the same parameter set, including the
            // template JSON.
            var genericARMDeployment = new OperationTemplateItem()
            {
                Name = typeof(Operations.GeneralArmTemplateDeploymentOp).Name,
                Label = "Deploy Arm Template",
                Provider = providerName,
                Type = OperationTemplateItemType.Operation,
                MaxRetryAttempts = 1,
                Params = new JsonParameters(ArmParameters)

            };
            genericARMDeployment.Params.AddOrUpdate("ResourceGroupName", ResourceGroupName);
            genericARMDeployment.Params.Add("TenantResourceGroupId", TenantResourceGroupId);
            genericARMDeployment.Params.AddOrUpdate("Location", Location);
            genericARMDeployment.Params.AddOrUpdate("ArmTemplateJson", _armTemplateJson);
            Operations.Add(genericARMDeployment);


            // The template is parsed again here only to look at its resource types, which decides
            // whether the sync step is appended.
            var template = Template.LoadFromJson(_armTemplateJson);
            // Matching ignores case, so "microsoft.compute/virtualmachines" also matches. A
            // template with only a storage account yields three steps; a template with one VM
            // yields four.
            if (template.Resources.Any(c => c.Type.Equals("Microsoft.Compute/virtualMachines", StringComparison.OrdinalIgnoreCase)))
            { 
                //Sync virtualmachines only if at least one is in the ARM template.
                var syncVMOnArmDeploymentTemplate = new OperationTemplateItem()
                {
                    Name = typeof(Operations.SyncResourceGroupVmToVConnectOp).Name,
                    Label = "Sync Created Virtual Machines",
                    Provider = providerName,
                    Type = OperationTemplateItemType.Operation,
                    MaxRetryAttempts = 1,
                    Params = new JsonParameters(ArmParameters)

                };
                // The sync step gets the group, tenant id and location but not the template JSON.
                syncVMOnArmDeploymentTemplate.Params.Add("ResourceGroupName", ResourceGroupName);
                syncVMOnArmDeploymentTemplate.Params.Add("TenantResourceGroupId", TenantResourceGroupId);
                syncVMOnArmDeploymentTemplate.Params.Add("Location", Location);
                Operations.Add(syncVMOnArmDeploymentTemplate);
            }

        }

    }
}
