/*
 * Describes the deletion of a standalone EC2 virtual machine as a template holding a single coded
 * operation, with AwsEc2VmOperationsProvider named as its provider. Both constructors hand the VM,
 * template, connection, config and subscription identifiers to BaseVMOperationTemplate and then
 * call Init. The overrides supply the deployment name, the basic deployment data and the one-item
 * operation list.
 */
using SelbeLix.Operations.Common;
using System;
using SelbeLix.WAP.VConnect.Platforms.Aws.Operations;

namespace SelbeLix.WAP.VConnect.Platforms.Aws.CodedOperationTemplates
{
    public class DeleteAwsEc2VmTemplate : BaseVMOperationTemplate
    {
        public DeleteAwsEc2VmTemplate(string vmName,
                            int vmTemplateId,
                            int platformConnectionId,
                            int vmConfigDataId,
                            string subscriptionId,
                            string userEmailId,
                            string templatesSubLookupPath,
                            string operationTemplateFileName = "AwsEC2StandAloneVMDeleteTemplate.json"
)
            : base(platformConnectionId, subscriptionId, userEmailId, vmName, vmConfigDataId, vmTemplateId,
                    templatesSubLookupPath)
        {
            // Init runs after the base constructor has stored the identifiers, so anything it
            // reads from base properties is already set.
            Init();
        }

        public DeleteAwsEc2VmTemplate(string vmName,
                            int vmTemplateId,
                            int platformConnectionId,
                            int vmConfigDataId,
                            string subscriptionId,
                            string userEmailId,
                            string operationsTemplateJson,
                            bool isOperationsTemplateJson)
            : base(platformConnectionId, subscriptionId, userEmailId, vmName, vmConfigDataId, vmTemplateId,
                    operationsTemplateJson)
        {
            Init();
        }
        public override string DeploymentName
        {
            // For VMName "web01" and VMConfigDataId 42 this gives "AWS-EC2-DeleteVM-web01-42".
            get { return string.Format("AWS-EC2-DeleteVM-{0}-{1}", this.VMName, this.VMConfigDataId); }
        }

        public override IDeploymentData GetDeploymentData()
        {
            return base.GetBasicDeploymentData();
        }

        protected override void AddDefaultOperationTemplateItems()
        {
            string providerName = "AwsEc2VmOperationsProvider";

            Name = this.GetType().FullName;

            // The item's Name is the short class name of DeleteAwsEc2VmOp, so renaming that class
            // changes the value stored here.
            OperationTemplateItem delete = new OperationTemplateItem
            {
                Name = typeof(DeleteAwsEc2VmOp).Name,
                Label = "Delete VM",
                Provider = providerName,
                Type = OperationTemplateItemType.CodedOperation
            };
            Operations.Add(delete);
        }
    }
}
