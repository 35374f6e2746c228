/*
 * Defines an abstract base for operations on a virtual machine, built on BaseOperationTemplate.
 * Both constructors that take identity arguments chain through this(...) to the JSON or
 * path-and-file-name constructor, so the base template is set up before SetBasicProperties assigns
 * the VM's ids, name and owner. A subclass supplies DeploymentName and calls
 * GetBasicDeploymentData to get a Created DeploymentInfo carrying the VM's id and name,
 * GetInputProperties and the ToString text.
 */
using SelbeLix.WAP.Common;
using SelbeLix.WAP.Common.Utilities;

namespace SelbeLix.Operations.Common
{
    public abstract class BaseVMOperationTemplate : BaseOperationTemplate
    {
        protected BaseVMOperationTemplate(string templatesSubLookupPath, string operationTemplateFileName)
            : base(templatesSubLookupPath, operationTemplateFileName)
        {

        }

        protected BaseVMOperationTemplate(string operationsTemplateJson)
            : base(operationsTemplateJson)
        {

        }

        /// <summary>
        /// Chains to the JSON constructor, then copies the identity arguments, so the template
        /// exists before any property is set.
        /// </summary>
        protected BaseVMOperationTemplate(int platformConnectionId, string subscriptionId, string userEmailId, string vmName,
                                            int vmConfigDataId, int vmTemplateId, string operationsTemplateJson)
            : this(operationsTemplateJson)
        {
            SetBasicProperties(platformConnectionId, subscriptionId, userEmailId, vmName, vmConfigDataId, vmTemplateId);
        }

        protected BaseVMOperationTemplate(int platformConnectionId, string subscriptionId, string userEmailId, string vmName,
                                            int vmConfigDataId, int vmTemplateId, string templatesSubLookupPath,
                                            string operationTemplateFileName)
            : this(templatesSubLookupPath, operationTemplateFileName)
        {
            SetBasicProperties(platformConnectionId, subscriptionId, userEmailId, vmName, vmConfigDataId, vmTemplateId);
        }

        public string VMName { get; set; }
        public int VMTemplateId { get; set; }
        public int PlatformConnectionId { get; set; }
        public int VMConfigDataId { get; set; }
        public string UserEmailId { get; set; }
        public string SubscriptionId { get; set; }

        public abstract string DeploymentName { get; }

        /// <summary>
        /// Holds the assignments shared by both identity constructors, so each constructor sets the
        /// same six properties.
        /// </summary>
        private void SetBasicProperties(int platformConnectionId, string subscriptionId, string userEmailId, string vmName,
                                            int vmConfigDataId, int vmTemplateId)
        {
            PlatformConnectionId = platformConnectionId;
            SubscriptionId = subscriptionId;
            UserEmailId = userEmailId;
            VMName = vmName;
            VMConfigDataId = vmConfigDataId;
            VMTemplateId = vmTemplateId;
        }

        /// <summary>
        /// ResourceId is VMConfigDataId in decimal text, e.g. 7 becomes "7"; ResourceType is loaded
        /// with a different resource id from the network base's.
        /// </summary>
        protected IDeploymentData GetBasicDeploymentData()
        {
            var inpParams = GetInputProperties();
            var templateStr = ToString();
            return new DeploymentInfo()
            {
                DeploymentName = DeploymentName,
                ResourceId = VMConfigDataId.ToString(),
                ResourceName = VMName,
                ResourceType = ResourceLoader.LoadString(397454267),
                OwnerEmailId = UserEmailId,
                OwnerId = SubscriptionId,
                Status = DeploymentStatus.Created,
                InputParameters = inpParams,
                OperationTemplateJson = templateStr
            };
        }
    }
}
