using SelbeLix.WAP.Common;

namespace SelbeLix.WAP.VConnect.Api.Controllers
{
    /// <summary>
    /// Licensed feature names checked by the ARM template and deployment request actions.
    /// </summary>
    public static class FeatureCodes
    {
        public const string DeploymentRequests = VConnectConstants.RequestManagementServiceFeature;
        public const string ArmTemplates = "ArmTemplates";
    }

    /// <summary>
    /// Messages and defaults of the ARM template repository (an Azure storage table of shared templates
    /// and a local share folder).
    /// </summary>
    public static class GlbConstants
    {
        public const string messageAttachmentDoesNotExists = "The attachment does not exist.";
        public const string messageNoPermissionsToCloneLocalShareTemplate = "No template publisher is set: local share templates cannot be cloned.";
        public const string DefaultAzurePrivateTemplatesPublisher = "SelbeLix";
        public const string DefaultAzurePrivateTemplatesDirname = "templates";
        public const string DefaultVmConfigAzureStorageAccountConnectionString = "UseDevelopmentStorage=true";
        public const string DefaultArmTemplatesAzureStorageTableName = "ArmTemplates";
    }

    /// <summary>
    /// Group of the application settings read by the template repository.
    /// </summary>
    public static class SettingTypeConstants
    {
        public const string Platform = "Platform";
    }

    /// <summary>
    /// Names of the template repository settings (application setting or cloud configuration).
    /// </summary>
    public static class SettingNameConstants
    {
        public const string AzurePrivateTemplatesPublisher = "AzurePrivateTemplatesPublisher";
        public const string AzurePrivateTemplatesDirname = "AzurePrivateTemplatesDirname";
        public const string VmConfigAzureStorageAccountConnectionString = "VmConfigAzureStorageAccountConnectionString";
        public const string ArmTemplatesAzureStorageTableName = "ArmTemplatesAzureStorageTableName";
        public const string AzureTemplateRepositoryLocalSharePath = "AzureTemplateRepositoryLocalSharePath";
    }
}
