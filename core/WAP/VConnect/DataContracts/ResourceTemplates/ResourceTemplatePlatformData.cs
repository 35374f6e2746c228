using System.Collections.Generic;
using System.Linq;
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.Public.Contracts;

namespace SelbeLix.WAP.VConnect.DataContracts.ResourceTemplates
{
    /// <summary>
    /// A template bound to one platform: its VM resources and the schema of its
    /// parameters with their defaults, as a workflow's "create VM in resource group" reads them.
    /// </summary>
    public class ResourceTemplatePlatformData
    {
        public ResourceTemplateResources Resources { get; set; }
        public ResourceTemplateParametersSchema ParametersSchema { get; set; }

        /// <summary>
        /// The first VM resource on the given platform, or null.
        /// </summary>
        public ResourceTemplateVmResource GetVmResource(ConnectionTypeEnum platformType)
        {
            return Resources.VirtualMachines.FirstOrDefault(r => r.ProviderType == platformType);
        }
    }

    public class ResourceTemplateResources
    {
        public ResourceTemplatePlatform Platform { get; set; }
        public List<ResourceTemplateVmResource> VirtualMachines { get; set; } = new List<ResourceTemplateVmResource>();
    }

    public class ResourceTemplatePlatform
    {
        public ConnectionTypeEnum ProviderType { get; set; }
    }

    /// <summary>
    /// A VM resource: the platform it runs on, where on it (boundary and pool) and its properties.
    /// </summary>
    public class ResourceTemplateVmResource
    {
        public ConnectionTypeEnum ProviderType { get; set; }
        public int OperationalBoundaryId { get; set; }
        public int ResourcePoolId { get; set; }
        public ResourceDefProperties Properties { get; set; }
    }

    public class ResourceTemplateParametersSchema
    {
        public JsonParameters DefaultVariables { get; set; }
        public ResourceDefProperties Parameters { get; set; } = new ResourceDefProperties();
    }
}
