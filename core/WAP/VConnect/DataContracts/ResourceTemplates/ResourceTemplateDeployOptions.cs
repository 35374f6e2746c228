/*
 * Carries a subscription id and the resource template parameter definitions to deploy, and that
 * list starts empty rather than null.
 */
using System.Collections.Generic;

namespace SelbeLix.WAP.VConnect.DataContracts.ResourceTemplates
{
    public class ResourceTemplateDeployOptions
    {
        public string SubscriptionId { get; set; }
        public List<ResourceTemplateParamDef> ResourceTemplates { get; set; }

        public ResourceTemplateDeployOptions()
        {
            ResourceTemplates = new List<ResourceTemplateParamDef>();
        }
    }
}
