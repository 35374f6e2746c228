/*
 * Carries the input for deploying an ARM resource template through a subscription connection, and
 * the choices offered before such a deployment is created. The constructors create the
 * collections, so a fresh instance has an empty ParameterValues and empty lists rather than null.
 * ResourceTemplateInput is left null until set.
 */
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.DataContracts.DataContracts.Azure;
using SelbeLix.WAP.VConnect.DataContracts.ResourceTemplates;
using System.Collections.Generic;

namespace SelbeLix.WAP.VConnect.DataContracts.Azure
{
    public class ArmTemplateConnectionDeploymentInput
    {
        public int SubscriptionConnectionId { get; set; }
        /// <summary>
        /// The VConnect resource group and the Azure resource group are two separate strings.
        /// Setting one does not fill the other.
        /// </summary>
        public string VConnectResourceGroup { get; set; }
        public string AzureResourceGroup { get; set; }
        public long ResourceTemplateId { get; set; }
        public ParameterValues TemplateParamValues { get; set; }
        public DeployResourceTemplateInput ResourceTemplateInput { get; set; }

        public ArmTemplateConnectionDeploymentInput()
        {
            TemplateParamValues = new ParameterValues();
        }
    }
    /// <summary>
    /// Groups the resource groups, locations and template summaries offered for one subscription
    /// connection, together with a flag about creating new resource groups.
    /// </summary>
    public class ArmTemplateDeploymentCreationOptions
    {
        public string ConnectionName { get; set; }
        public int SubscriptionConnectionId { get; set; }

        public bool IsAllowNewResourceGroupCreation { get; set; }
        public List<AzureResourceGroup> AzureResourceGroups { get; set; }
        public List<AzureLocation> Locations { get; set; }
        public List<ArmTemplateBasicInfo> TemplateInfos { get; set; }

        public ArmTemplateDeploymentCreationOptions()
        {
            Locations = new List<AzureLocation>();
            AzureResourceGroups = new List<AzureResourceGroup>();
            TemplateInfos = new List<ArmTemplateBasicInfo>();
        }
    }
}
