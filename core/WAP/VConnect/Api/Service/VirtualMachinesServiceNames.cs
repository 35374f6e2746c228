/*
 * Holds the fixed strings the VM services share: error message texts, custom property and config
 * key names, entity paths, Guacamole setting keys and paths, and the VM name pattern. Messages
 * with {0}, {1} and {2} are composite format strings filled by position, so a caller must pass as
 * many arguments as the highest placeholder needs. Several keys are bound at compile time to
 * VConnectDataContext constants and change with them. DataContractConstants.VMConfig alone is read
 * when its class is first initialized.
 */
using SelbeLix.WAP.VConnect.Api.DataContext;

namespace SelbeLix.WAP.VConnect.Api.Service
{
    /// <summary>
    /// Messages of the VM services' errors.
    /// </summary>
    public static class ErrorMessages
    {
        /// <summary>
        /// Placeholder {0} takes the failure text; for example, string.Format(FailedOperation,
        /// "timeout") gives "The operation failed: timeout".
        /// </summary>
        public const string FailedOperation = "The operation failed: {0}";
        public const string VMNameAlreadyExists = "A VM with this name already exists.";
        /// <summary>
        /// Has no placeholder and ends in a space, so the id is written after it by concatenation;
        /// for example, ObjectWithIdNotFound + 42 gives "No object found with id 42".
        /// </summary>
        public const string ObjectWithIdNotFound = "No object found with id ";
        public const string OperationsDeploymentNotFound = "No deployment found for the VM config {0}.";
        /// <summary>
        /// Takes three arguments in this order: current state, desired state and operation status.
        /// </summary>
        public const string CouldNotResetVMState = "The VM state can't be reset (current state {0}, desired state {1}, operation status {2}).";
        public const string VMScreenshotIsOnlyAvailableInVMWare = "Screenshots are only available for vCenter VMs.";
        public const string ChooseComputeInstanceInLimits = "Choose CPU cores and memory within the configured limits.";
        public const string ConfigurationResourcePoolInvalidCPUMemory = "The resource pool can't give this VM the CPU and memory asked for.";
        public const string WarningSubscriptionQuotaExceeded = "The subscription quota would be exceeded: {0}";
        /// <summary>
        /// Takes three arguments in this order: VM name, VM id and target subscription.
        /// </summary>
        public const string VMMigrationCouldNotBeSubmitted = "The migration of VM {0} (id {1}) to subscription {2} could not be submitted.";

        public static class SubscriptionQuota
        {
            public const string WarningLimitsExceeded = "The subscription quota limits would be exceeded: {0}";
        }

        public static class VSphere
        {
            public const string ErrorConnecting = "Error connecting to vCenter: ";
        }

        public static class ResourceCommand
        {
            public const string NotFound = "The resource command was not found.";
        }
    }

    /// <summary>
    /// Names of custom properties on VM configs, connections and template definitions.
    /// </summary>
    public static class CustomPropNames
    {
        public static class CiColumnNames
        {
            public const string ResourcePoolName = "ResourcePoolName";
            public const string FolderName = "FolderName";
            public const string HasPostRestoreConfiguration = "HasPostRestoreConfiguration";
        }

        public static class Connection
        {
            public const string AllowedDatastores = "AllowedDatastores";
            public const string AllowedTemplates = "AllowedTemplates";
        }

        public static class Def
        {
            public const string DefaultOSDiskSizeMB = "DefaultOSDiskSizeMB";
        }
    }

    public static class ConfigKeyNames
    {
        public static class Host
        {
            public const string DefaultMaxValueOfCpuCores = "DefaultMaxValueOfCpuCores";
            public const string DefaultMaxValueOfMemoryMB = "DefaultMaxValueOfMemoryMB";
        }
    }

    /// <summary>
    /// Entity paths and the resource type the VM deployments are stored under.
    /// </summary>
    public static class DataContractConstants
    {
        public const string Operations = "Operations";
        public const string VMRuntimeData = "VMRuntime";
        // The resource type BaseVMOperationTemplate gives VM deployments.
        public static readonly string VMConfig = ResourceLoader.LoadString(397454267);
    }

    public static class ProductSettingsCategory
    {
        public const string EmailRequestModel = "EmailRequestModel";
    }

    public static class ObjectCategoryNames
    {
        public const string RealTimeCI = "RealTimeCI";
    }

    public static class CallLogTypes
    {
        public const string API_EXCEPTION = "API_EXCEPTION";
    }

    public static class FSortDirections
    {
        public const string DESC = "desc";
    }

    public static class VMLinkType
    {
        public const string Update = "ReconfigureVM";
    }

    public static class VConnectApiConfiguration
    {
        /// <summary>
        /// Accepts 1 to 63 characters: a leading letter or digit, then letters, digits or hyphens.
        /// For example, "web-01" matches, while "-web" and a 64-character name don't. Underscores
        /// and dots never match.
        /// </summary>
        public const string VMNameRegEx = "^[A-Za-z0-9][A-Za-z0-9-]{0,62}$";
    }

    public static class AppSettingKeys
    {
        /// <summary>
        /// A const copied from VConnectDataContext, so that member must itself be a compile-time
        /// constant, and both names always carry the same text.
        /// </summary>
        public const string GuacamoleSettings = VConnectDataContext.AdditionalSettingsGroupName;
    }

    public static class GuacamoleSettingsKeys
    {
        /// <summary>
        /// Like the key above, these three keys take the VConnectDataContext constants' values, so
        /// changing one there changes what is looked up here.
        /// </summary>
        public const string GuacamoleUrl = VConnectDataContext.GuacamoleServerUrl;
        public const string GuacamoleSecretKey = VConnectDataContext.GuacamoleServerSecurityKey;
        public const string GuacamoleIntegrationProperties = VConnectDataContext.GuacamoleProperties;
        public const string RdpDomain = "RdpDomain";
    }

    public static class GuacamoleProtocols
    {
        public const string RDPString = "rdp";
        public const string SSHString = "ssh";
    }

    /// <summary>
    /// Paths of Guacamole's web application: its JSON sign-in API and the client link's parts.
    /// </summary>
    public static class FrameworkConstants
    {
        /// <summary>
        /// A relative path with no leading slash, so resolving it against a base URI that ends in a
        /// slash keeps the base's directory.
        /// </summary>
        public const string GuacJsonAuthUri = "api/tokens";
        public const string GuacAuthToken = "";
        public const string GuacDataSourceUri = "json";
        public const string GuacNamespaceUri = "";
    }
}
