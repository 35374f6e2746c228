/*
 * Builds the operation template for deploying a standalone VM from a VM template. It appends five
 * coded steps in order: per-tenant resource pool creation, deployment, customization, a
 * resource-config update and final result processing. The IsCreateResourcePoolPerTenant flag is
 * set in both constructors before Init. Its negation is written in two places: the pool step's
 * Disabled parameter and the deployment input parameters.
 */
using System;
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.Common.Operations;

namespace SelbeLix.WAP.VConnect.VMWare.Operations.CodedOperationTemplates
{
    public class DeployVMTemplate : BaseVMOperationTemplate
    {
        private bool isCreateResourcePoolPerTenant;

        public DeployVMTemplate(string vmName, int vmTemplateId, int vSphereConnectionId,
            int vmConfigDataId, string subscriptionId, string userEmailId, bool isCreateResourcePoolPerTenant, string templatesSubLookupPath, string operationTemplateFileName= "VCenterStandAloneVMCreateTemplate.json")
            : base(vSphereConnectionId, subscriptionId, userEmailId, vmName, vmConfigDataId, vmTemplateId, templatesSubLookupPath, operationTemplateFileName)
        {
            // Assigned before Init because AddDefaultOperationTemplateItems reads this flag, so it
            // must already hold the caller's value when items are built.
            this.IsCreateResourcePoolPerTenant = isCreateResourcePoolPerTenant;
            Init();
        }

        /// <summary>
        /// Takes the template as a JSON string; isOperationsTemplateJson is not read and only
        /// separates this signature from the file-path overload.
        /// </summary>
        public DeployVMTemplate(string vmName, int vmTemplateId, int vSphereConnectionId,
            int vmConfigDataId, string subscriptionId, string userEmailId, bool isCreateResourcePoolPerTenant, string operationsTemplateJson, bool isOperationsTemplateJson)
            : base(vSphereConnectionId, subscriptionId, userEmailId, vmName, vmConfigDataId, vmTemplateId, operationsTemplateJson)
        {
            this.IsCreateResourcePoolPerTenant = isCreateResourcePoolPerTenant;
            Init();
        }

        public int VSphereConnectionId => PlatformConnectionId;

        public bool IsCreateResourcePoolPerTenant
        {
            get => isCreateResourcePoolPerTenant;
            set => isCreateResourcePoolPerTenant = value;
        }

        public override string DeploymentName
        {
            // Example: VMName "web01" with VMConfigDataId 42 gives "Deploy of web01-42".
            get { return string.Format(@"Deploy of {0}-{1}", VMName, VMConfigDataId); }
        }

        public override IDeploymentData GetDeploymentData()
        {
            var deploymentData = GetBasicDeploymentData();
            // The key becomes "ResourcePoolParams.CreateResourcePoolOp" and the value is the
            // negated flag. Example: with IsCreateResourcePoolPerTenant false, true is stored.
            deploymentData.InputParameters.Add(@"ResourcePoolParams." + typeof(CreateResourcePoolOp).Name, !IsCreateResourcePoolPerTenant);
            return deploymentData;
        }

        protected override void AddDefaultOperationTemplateItems()
        {
            var opsProviderTypeFullName = typeof(VConnectOperationsProvider).Name;

            this.Name = typeof(DeployVMTemplate).FullName;

            var createResourcePoolForTenantOpTI = new OperationTemplateItem
            {
                Name = typeof(CreateResourcePoolOp).Name,
                Label = CAConstants.OperationDescription_CreateResourcePoolForTenantIfNeeded,
                Provider = opsProviderTypeFullName,
                Type = OperationTemplateItemType.Coded
            };
            // The pool step is always added but marked disabled unless per-tenant pools are
            // requested. Example: a flag of true stores Disabled = false.
            createResourcePoolForTenantOpTI.Params.Add(CAConstants.OP_ParamKey_Disabled, !IsCreateResourcePoolPerTenant);
            Operations.Add(createResourcePoolForTenantOpTI);

            var DeployVMOp = new OperationTemplateItem
            {
                Name = typeof(DeployVMFromTemplateOp).Name,
                Label = CAConstants.OperationDescription_Deploy,
                Provider = opsProviderTypeFullName,
                Type = OperationTemplateItemType.Coded
            };
            Operations.Add(DeployVMOp);

            var customizeVMOpTI = new OperationTemplateItem
            {
                Name = typeof(CustomizeVMOp).Name,
                Label = CAConstants.OperationDescription_CustomizeVM,
                Provider = opsProviderTypeFullName,
                Type = OperationTemplateItemType.Coded
            };
            Operations.Add(customizeVMOpTI);
            
            var updateResourceConfigOp_old_TI = new OperationTemplateItem
            {
                Name = typeof(UpdateResourceConfigOp).Name,
                Label = CAConstants.OperationDescription_SuccessAndFinishUp,
                Provider = opsProviderTypeFullName,
                Type = OperationTemplateItemType.Coded
            };
            // Msg_105 here versus Msg_103 in the delete template keeps the two update steps' ids
            // apart.
            updateResourceConfigOp_old_TI.Params.Add(CAConstants.OP_ParamKey_UpdateId, CAConstants.Msg_105);
            Operations.Add(updateResourceConfigOp_old_TI);

            // The finishing step is appended after the status update, so it is the last item in
            // Operations.
            var FinishCreateVM = new OperationTemplateItem
            {
                Name = typeof(FinishCreateVMOp).Name,
                Label = CAConstants.OperationDescription_DscResultProcessing,
                Provider = opsProviderTypeFullName,
                Type = OperationTemplateItemType.Coded
            };
            Operations.Add(FinishCreateVM);
        }
    }
}
