/*
 * Describes the creation of a standalone EC2 virtual machine as a template of two coded operations
 * for AwsEc2VmOperationsProvider: a deploy step followed by a finalize step. Both constructors
 * pass the identifiers to BaseVMOperationTemplate and then call Init. The overrides give the
 * deployment name, the basic deployment data and the ordered operation list.
 */
using SelbeLix.Operations.Common;
using System;
using SelbeLix.WAP.VConnect.Platforms.Aws.Operations;

namespace SelbeLix.WAP.VConnect.Platforms.Aws.CodedOperationTemplates
{
    public class DeployAwsEc2VmTemplate : BaseVMOperationTemplate
    {
        public DeployAwsEc2VmTemplate(string vmName,
                            int vmTemplateId,
                            int platformConnectionId,
                            int vmConfigDataId,
                            string subscriptionId,
                            string userEmailId,
                            string templatesSubLookupPath,
                            string operationTemplateFileName = "AwsEC2StandAloneVMCreateTemplate.json"
)
            : base(platformConnectionId, subscriptionId, userEmailId, vmName, vmConfigDataId,
                    vmTemplateId, templatesSubLookupPath)
        {
            Init();
        }

        public DeployAwsEc2VmTemplate(string vmName,
                    int vmTemplateId,
                    int platformConnectionId,
                    int vmConfigDataId,
                    string subscriptionId,
                    string userEmailId,
                    string operationsTemplateJson,
                    bool isOperationsTemplateJson)
            : base(platformConnectionId, subscriptionId, userEmailId, vmName,
                    vmConfigDataId, vmTemplateId, operationsTemplateJson)
        {
            Init();
        }
        public override string DeploymentName
        {
            // For VMName "app1" and VMConfigDataId 7 this yields "AWS-EC2-DeployVM-app1-7".
            get { return string.Format("AWS-EC2-DeployVM-{0}-{1}", this.VMName, this.VMConfigDataId); }
        }

        public override IDeploymentData GetDeploymentData()
        {
            return base.GetBasicDeploymentData();
        }

        protected override void AddDefaultOperationTemplateItems()
        {
            string providerName = "AwsEc2VmOperationsProvider";

            // Name is the namespace-qualified type name, so it differs between this template and
            // the delete template even though both share a base class.
            Name = this.GetType().FullName;

            // The deploy item is added first and carries a MaxRetryAttempts of 1, against 2 for
            // the finalize item.
            OperationTemplateItem create = new OperationTemplateItem
            {
                Name = typeof(DeployAwsEc2VmOp).Name,
                Label = "Deploy AWS VM Template",
                Provider = providerName,
                Type = OperationTemplateItemType.CodedOperation,
                MaxRetryAttempts = 1
            };
            Operations.Add(create);

            OperationTemplateItem finalize = new OperationTemplateItem
            {
                Name = typeof(FinishCreateAwsEc2VmOp).Name,
                Label = "Finalize VM Creation",
                Provider = providerName,
                Type = OperationTemplateItemType.CodedOperation,
                MaxRetryAttempts = 2
            };
            // Added after the deploy item, so finalization comes second in the list; both item
            // names come from the short class names of their operation types.
            Operations.Add(finalize);
        }
    }
}
