/*
 * Builds the operation plan for creating an Azure virtual network. Both constructors pass the
 * network and connection identifiers to BaseNetworkOperationTemplate and then call Init. The first
 * names a template file under a lookup path, AzureVirtualNetworkCreateTemplate.json by default,
 * and the second passes the plan as a JSON string. No operation items are added here, unlike in
 * the VM templates. This class only fixes the deployment name and delegates the deployment record
 * to GetBasicDeploymentData.
 */
using SelbeLix.Operations.Common;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Platforms.Azure.Operations;
using SelbeLix.WAP.VConnect.Public.Contracts;
using System.Data.Common;

namespace SelbeLix.WAP.VConnect.Platforms.Azure.CodedOperationTemplates
{
    public class DeployAzureNetworkTemplate : BaseNetworkOperationTemplate
    {
       public DeployAzureNetworkTemplate(string networkName,
            long resourceConfigDataId,
            int networkTemplateId,
            int platformConnectionId,           
            long resourceTemplateId,
            string subscriptionId,
            string userEmailId,
            string templatesSubLookupPath,
            string operationTemplateFileName = "AzureVirtualNetworkCreateTemplate.json")
            : base(networkName,
                  resourceConfigDataId,
                  networkTemplateId,
                  platformConnectionId, 
                  resourceTemplateId,                 
                  subscriptionId,
                  userEmailId,
                  templatesSubLookupPath,
                  operationTemplateFileName)
        {
            Init();
        }

        public DeployAzureNetworkTemplate(string networkName,
            long resourceConfigDataId,
            int networkTemplateId,
            int platformConnectionId,            
            long resourceTemplateId,
            string subscriptionId,
            string userEmailId,
            string operationsTemplateJson, bool isOperationsTemplateJson)
            : base(networkName,
                  resourceConfigDataId,
                  networkTemplateId,
                  platformConnectionId, 
                  resourceTemplateId,
                  subscriptionId,
                  userEmailId,
                  operationsTemplateJson
                  )
        {

            Init();
        }       
        public override IDeploymentData GetDeploymentData()
        {
            // The deployment record comes entirely from the base class; this class adds no fields
            // of its own to it.
            return GetBasicDeploymentData();
        }
        public override string DeploymentName
        {
            get
            {
                // Combines the network name with the resource config id so that repeated networks
                // with one name stay distinct; for example, "vnet-a" with id 1001 gives
                // "Azure-CreateVirtualNetwork-vnet-a-1001".
                return $"Azure-CreateVirtualNetwork-{this.NetworkName}-{this.ResourceConfigDataId}";
            }
        }

        

    }
}
