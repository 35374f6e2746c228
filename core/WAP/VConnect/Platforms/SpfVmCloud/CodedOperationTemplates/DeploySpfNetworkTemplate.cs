/*
 * Describes the creation of a virtual network on SpfVmCloud as an operation template built on the
 * network base class. That class receives the network identifiers, the parameter values and either
 * a template file or inline JSON before Init is called. This class adds no operation items of its
 * own.
 */
using SelbeLix.Operations.Common;
using SelbeLix.WAP.Common;

namespace SelbeLix.WAP.VConnect.Platforms.SpfVmCloud.CodedOperationTemplates
{
    public class DeploySpfNetworkTemplate : BaseNetworkOperationTemplate
    {
        /// <summary>
        /// Reading always returns NetworkName, and because the setter is empty, assigning a value
        /// has no effect.
        /// </summary>
        public string IpPoolName { get { return NetworkName; } set { } }

        public DeploySpfNetworkTemplate(string networkName, long resourceConfigDataId, int networkTemplateId, int platformConnectionId, long resourceTemplateId, string subscriptionId, string userEmailId, ParameterValues paramValues, string templatesSubLookupPath, string operationTemplateFileName = "SpfVirtualNetworkCreateTemplate.json") : base(networkName, resourceConfigDataId, networkTemplateId, platformConnectionId, resourceTemplateId, subscriptionId, userEmailId, templatesSubLookupPath, operationTemplateFileName, paramValues) { Init(); }
        public DeploySpfNetworkTemplate(string networkName, long resourceConfigDataId, int networkTemplateId, int platformConnectionId, long resourceTemplateId, string subscriptionId, string userEmailId, ParameterValues paramValues, string operationTemplateJson, bool isOperationTemplateJson) : base(networkName, resourceConfigDataId, networkTemplateId, platformConnectionId, resourceTemplateId, subscriptionId, userEmailId, operationTemplateJson, paramValues) { Init(); }

        public override IDeploymentData GetDeploymentData()
        {
            return GetBasicDeploymentData();
        }

        /// <summary>
        /// With NetworkName "net1" and ResourceConfigDataId 7, this gives
        /// "SpfVmCloud-CreateVirtualNetwork-net1-7".
        /// </summary>
        public override string DeploymentName { get { return $"SpfVmCloud-CreateVirtualNetwork-{NetworkName}-{ResourceConfigDataId}"; } }
    }
}
