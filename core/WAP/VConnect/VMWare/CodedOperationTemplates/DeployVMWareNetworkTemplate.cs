/*
 * Describes the deployment of a new VMware network. Both constructors pass the network and
 * resource identifiers to BaseNetworkOperationTemplate and then call Init. The first finds the
 * operations template by file name, defaulting to VCenterVirtualNetworkCreateTemplate.json, under
 * a sub-lookup path, while the second takes the template JSON directly. Deployment data comes from
 * the base class's basic deployment data.
 */
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.Public.Contracts;

namespace SelbeLix.WAP.VConnect.VMWare.CodedOperationTemplates
{
    /// <summary>
    /// Called to deploy a new network 
    /// </summary>
    public class DeployVMWareNetworkTemplate : BaseNetworkOperationTemplate
    {
        public DeployVMWareNetworkTemplate(string networkName, long resourceConfigDataId, int networkTemplateId, int platformConnectionId, 
            long resourceTemplateId, string subscriptionId, string userEmailId, string templatesSubLookupPath, 
            string operationTemplateFileName = "VCenterVirtualNetworkCreateTemplate.json")
			:base(networkName, resourceConfigDataId, networkTemplateId, platformConnectionId, resourceTemplateId, subscriptionId, userEmailId, templatesSubLookupPath, operationTemplateFileName)
		{
            // Init runs only after the base constructor has stored all the identifiers.
            base.Init();
		}

        public DeployVMWareNetworkTemplate(string networkName, long resourceConfigDataId, int networkTemplateId, int platformConnectionId, 
            long resourceTemplateId, string subscriptionId, string userEmailId, string operationoperationsTemplateJson, bool isOperationsTemplateJson)
            : base(networkName, resourceConfigDataId, networkTemplateId, platformConnectionId, resourceTemplateId, subscriptionId, userEmailId, operationoperationsTemplateJson)
        {
            base.Init();
        }

        public override IDeploymentData GetDeploymentData()
        {
            return base.GetBasicDeploymentData();
        }

        public override string DeploymentName
        {
            // For network "Web01" with config id 42 this gives "Network Web01 (Config Id : 42)".
            get { return string.Format("Network {0} (Config Id : {1})", NetworkName, ResourceConfigDataId); }
        }
    }
}
