using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.DataContracts.ResourceTemplates;
using SelbeLix.WAP.VConnect.Public.Contracts;

namespace SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM
{
    /// <summary>
    /// A VM config to create from a template's VM resource: its name, platform, placement
    /// and values.
    /// </summary>
    public class CustomCommandParameters
    {
        public string Name { get; set; }
        public ConnectionTypeEnum PlatformType { get; set; }
        public JsonParameters DefaultParameters { get; set; }
        public int OperationalBoundaryId { get; set; }
        public int ResourcePoolId { get; set; }
        public ResourceDefProperties Parameters { get; set; }
    }

    /// <summary>
    /// The values a VM config step carries, with a description.
    /// </summary>
    public class CustomCommandParametersDataWithNameValue
    {
        public string Description { get; set; }
        public ConnectionTypeEnum PlatformType { get; set; }
        public JsonParameters DefaultParameters { get; set; }
        public ResourceDefProperties Parameters { get; set; }
    }

    /// <summary>
    /// What a VM config step does. Values are persisted.
    /// </summary>
    public enum CustomCommandOperationId
    {
        AddVmConfig = 100
    }

    /// <summary>
    /// Paths of the vConnect API, relative to its address.
    /// </summary>
    public static class RestApiConstantPaths
    {
        public const string PlatformVmConfigDefaultUrlPath = "api/vmconfigs";
    }
}
