/*
 * Shared names for the common VM services: the default compute and platform group names, parameter
 * and configuration names, and a license feature key.
 */
namespace SelbeLix.WAP.VConnect.Common
{
    public static class DefaultNames
    {
        // Name of the seeded default compute instance.
        public const string Compute = "Default";
    }
}

namespace SelbeLix.WAP.VConnect.Common.Service
{
    /// <summary>
    /// Compute instance groups of the platforms (as VConnectDataContext.GetComputeinstanceGroupFromConenctionType names them).
    /// </summary>
    public static class NetworkTypesNames
    {
        public const string Azure = "AzureDefault";
        public const string Heat = "OpenStackDefault";
        public const string Aws = "AwsDefault";
        public const string Ovs = "SpfVmCloudDefault";
    }

    public static class ParamDefGroupingName
    {
        public const string Parameters = "Parameters";
    }

    public static class ParamDefNames
    {
        public const string TemplateVmId = "TemplateVmId";
    }

    public static class VirtualMachineConfigurationType
    {
        public const string SnapIn = "SnapIn";
    }

    public enum VirtualMachineGroup
    {
        /// <summary>
        /// Being 0, Default is also the value of any VirtualMachineGroup field that was never set.
        /// </summary>
        Default = 0
    }

    public static class LicenseFeatures
    {
        /// <summary>
        /// The member name and the stored value differ; lookups use the value "RequestManagement".
        /// </summary>
        public const string Vc_RequestManagement = "RequestManagement";
    }
}
