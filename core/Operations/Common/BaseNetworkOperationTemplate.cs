/*
 * Defines an abstract base for operations on a network resource, built on BaseOperationTemplate.
 * Its constructors hand the base either a template lookup path and file name or a template JSON
 * string. The longer ones also store the network's identifiers, owner details and optional command
 * parameters in settable properties. A subclass supplies DeploymentName and calls
 * GetBasicDeploymentData, which combines those properties with GetInputProperties and ToString
 * into a DeploymentInfo whose status is Created.
 */
using SelbeLix.WAP.Common;

namespace SelbeLix.Operations.Common
{
    public abstract class BaseNetworkOperationTemplate : BaseOperationTemplate
    {
        /// <summary>
        /// Leaves every property at its default: null strings, zero ids and null CommandParams.
        /// </summary>
        public BaseNetworkOperationTemplate()
            : base()
        {
        }

        protected BaseNetworkOperationTemplate(string templatesSubLookupPath, string operationTemplateFileName)
            : base(templatesSubLookupPath, operationTemplateFileName)
        {
        }

        /// <summary>
        /// Loads the template through the lookup path and file name; paramValues defaults to null,
        /// so CommandParams may be null afterwards.
        /// </summary>
        public BaseNetworkOperationTemplate(string networkName, long resourceConfigDataId, int networkTemplateId, int platformConnectionId,
                                                long resourceTemplateId,
                                                string subscriptionId, string userEmailId, string templatesSubLookupPath, string operationTemplateFileName,
                                                ParameterValues paramValues = null) :
            base(templatesSubLookupPath, operationTemplateFileName)
        {
            NetworkName = networkName;
            NetworkTemplateId = networkTemplateId;
            PlatformConnectionId = platformConnectionId;
            ResourceTemplateId = resourceTemplateId;
            SubscriptionId = subscriptionId;
            this.ResourceConfigDataId = resourceConfigDataId;
            UserEmailId = userEmailId;
            CommandParams = paramValues;
        }

        /// <summary>
        /// Takes the same arguments as the constructor above, except that the template arrives as a
        /// JSON string passed to the base instead of a path and file name.
        /// </summary>
        public BaseNetworkOperationTemplate(string networkName, long resourceConfigDataId, int networkTemplateId, int platformConnectionId,
                                                long resourceTemplateId,
                                                string subscriptionId, string userEmailId, string operationTemplateJson,
                                                ParameterValues paramValues = null) :
            base(operationTemplateJson)
        {
            NetworkName = networkName;
            NetworkTemplateId = networkTemplateId;
            PlatformConnectionId = platformConnectionId;
            ResourceTemplateId = resourceTemplateId;
            SubscriptionId = subscriptionId;
            this.ResourceConfigDataId = resourceConfigDataId;
            UserEmailId = userEmailId;
            CommandParams = paramValues;
        }

        public string NetworkName { get; set; }
        public long ResourceConfigDataId { get; set; }
        public int NetworkTemplateId { get; set; }
        public int PlatformConnectionId { get; set; }
        public long ResourceTemplateId { get; set; }
        public string UserEmailId { get; set; }
        public string SubscriptionId { get; set; }

        public ParameterValues CommandParams { get; set; }

        public abstract string DeploymentName { get; }

        /// <summary>
        /// Reads the input properties and the serialized template first, then fills the record;
        /// DeploymentName comes from the subclass override, and ResourceId is the id in decimal
        /// text, e.g. 1024 becomes "1024".
        /// </summary>
        protected IDeploymentData GetBasicDeploymentData()
        {
            var inpParams = GetInputProperties();
            var templateStr = ToString();
            return new DeploymentInfo()
            {
                DeploymentName = DeploymentName,
                ResourceId = ResourceConfigDataId.ToString(),
                ResourceName = NetworkName,
                ResourceType = ResourceLoader.LoadString(397453516),
                OwnerEmailId = UserEmailId,
                OwnerId = SubscriptionId,
                Status = DeploymentStatus.Created,
                InputParameters = inpParams,
                OperationTemplateJson = templateStr
            };
        }

        /// <summary>
        /// Has an empty body, so no default operation template items are added here.
        /// </summary>
        protected override void AddDefaultOperationTemplateItems()
        {
        }
    }
}
