/*
 * Shared string keys, names and values used across the service: custom-property keys, settings
 * groups and their keys, product feature names, deployment template file names, and user-facing
 * messages. Nested classes group related constants. Most values equal their names, but several do
 * not (such as "Size (GB)" or "Physical Address"), so code must use the constant rather than
 * retype its name. Three static properties read EventLogLogger on each access, and ProductFeatures
 * maps connection types to the feature names declared here.
 */
using System;
using System.Collections.Generic;
using SelbeLix.WAP.VConnect.Public.Contracts;

namespace SelbeLix.WAP.Common
{
    public class VConnectConstants
    {
        /// <summary>
        /// Custom has the same value as ComputeInstanceCustomCategory, so the two cannot be told
        /// apart as bare strings.
        /// </summary>
        public class VMNamingScheme
        {
            public const string Custom = "Custom";
            public const string Fixed = "Fixed";
            public const string Prefix = "Prefix";
            public const string Vm = "Vm";
        }

        /// <summary>
        /// Only two states are named; any other state string matches neither.
        /// </summary>
        public class VMOperationStatus
        {
            public const string Running = "Running";
            public const string Stopped = "Stopped";
        }

        public class VMDevices
        {
            public const string VirtualDisk = "VirtualDisk";
            public const string OSDisk = "OSDisk";
            public const string DataDisk = "DataDisk";
            public const string Network = "Network";
        }

        /// <summary>
        /// Add, Expand and Delete are single words, while AddDisk, DeleteDisk and ExpandDisk are
        /// the same actions with "Disk" after a space; DiskName and DiskSize are keys, not actions.
        /// </summary>
        public class VMDiskOperation
        {
            public const string Add = "Add";
            public const string Expand = "Expand";
            public const string Delete = "Delete";

            public const string AddDisk = "Add Disk";
            public const string DeleteDisk = "Delete Disk";
            public const string ExpandDisk = "Expand Disk";
            public const string DiskName = "DiskName";
            public const string DiskSize = "DiskSize";
        }

        /// <summary>
        /// Keys for values kept in a record's custom properties. Several values differ from their
        /// names, such as VirtualDiskSize ("VirtualDiskSize (GB)"), HardDiskSizeGB ("Size (GB)"),
        /// NetworkAdapterMacAddress ("Physical Address") and IsVMDecommissioned ("Decommissioned"),
        /// so a key typed from the name will not find the value.
        /// </summary>
        public class CustomProperties
        {
            public const string SourceTemplateId = "SourceTemplateId";
            public const string VirtualDiskSize = "VirtualDiskSize (GB)";
            public const string OsDiskSize = "OsDiskSize";
            public const string TotalHardDiskSizeGB = "TotalHardDiskSizeGB";

            public const string HardDiskSizeGB = "Size (GB)";
            public const string Datastore = "Datastore";
            public const string DiskType = "DiskType";

            /// <summary>
            /// The value is all lower case, so a case-sensitive lookup with
            /// "OperationTemplatesDirectory" misses it.
            /// </summary>
            public const string OperationTemplatesDirectory = "operationtemplatesdirectory";
            public const string Datastores = "Datastores";
            public const string Storages = "Storages";
            public const string Networks = "Networks";
            public const string DVSwitches = "DVSwitches";
            public const string NumCoresPerSocket = "NumCoresPerSocket";

            public const string PublicIpAddress = "PublicIpAddress";

            public const string AwsKeyPair = "AwsKeyPair";
            public const string AwsSecurityGroups = "AwsSecurityGroups";
            public const string ComputeInstanceName = "ComputeInstanceName";
            public const string StorageInfo = "StorageInfo";

            public const string NetworkAdapterMacAddress = "Physical Address";

            public const string BackupProvider = "BackupProvider";
            public const string BackupConnections = "BackupConnections";

            //Templates
            public const string VMTemplates = "VMTemplates";
            public const string ResourceTemplates = "ResourceTemplates";

            //Backup limited features
            public const string IsHyperVBackupsEnabled = "IsHyperVBackupsEnabled";
            /// <summary>
            /// These keys have the same text as the IsHyperVBackupsEnabled and
            /// IsVMwareBackupsEnabled properties of SubscriptionBackupConnectionInfo, whose
            /// constructor fills its properties from the custom properties.
            /// </summary>
            public const string IsVMwareBackupsEnabled = "IsVMwareBackupsEnabled";

            //OpenStack            
            public const string OpenStackKeyPair = "OpenStackKeyPair";
            public const string OpenStackSecurityGroup = "OpenStackSecurityGroup";

            //Azure
            public const string AzureSecurityGroup = "AzureSecurityGroup";
            public const string ResourceGroupName = "ResourceGroupName";

            //VMCloud
            public const string VMCloudServerInfo = "vmcloudserverinfo";
            public const string IpPoolName = "IpPoolName";

            //VM Expiry and VM Decommissioning
            public const string IsVMAutoRenewEnabled = "IsVMAutoRenewEnabled";
            public const string IsVMExpired = "IsVMExpired";
            public const string VMExpiryDate = "VMExpiryDate";

            /// <summary>
            /// The two expiry warnings and the decommission warning each have their own sent flag,
            /// so each can be recorded as sent separately.
            /// </summary>
            public const string IsVMExpiryWarning1Sent = "IsVMExpiryWarning1Sent";
            public const string IsVMExpiryWarning2Sent = "IsVMExpiryWarning2Sent";
            public const string IsDecommissionWarningSent = "IsDecommissionWarningSent";

            /// <summary>
            /// The key is "Decommissioned", without the "Is" prefix that the name and the other
            /// flags here have.
            /// </summary>
            public const string IsVMDecommissioned = "Decommissioned";

            /// <summary>
            /// These are keys for the day counts of the two expiry warnings and of decommissioning
            /// and its warning; the numbers themselves are stored under them.
            /// </summary>
            public const string VMExpiryWarningNotification1Days = "VMExpiryWarningNotification1Days";
            public const string VMExpiryWarningNotification2Days = "VMExpiryWarningNotification2Days";
            public const string VMDecommissionDays = "VMDecommissionDays";
            public const string VMDecommissionWarningNotificationDays = "VMDecommissionWarningNotificationDays";

            public const string WorkFlowDefinitionId = "WorkFlowDefinitionId";

            public const string OperationTemplateId = "OperationTemplateId";
            public const string IsVMTemplatePublishedToGallery = "IsVMTemplatePublishedToGallery";
            public const string IsCommandPublishedToGallery = "IsCommandPublishedToGallery";
            public const string PublishedName = "PublishedName";
        }

        public class ComputeInstanceGroup
        {
            public const string AzureDefault = "AzureDefault";
            public const string SpfVmCloudDefault = "SpfVmCloudDefault";
            public const string AwsDefault = "AwsDefault";
            /// <summary>
            /// VCenterDefault is null, not a name; string.Equals and == treat two nulls as equal,
            /// but using it as a Dictionary key or calling a method on it throws.
            /// </summary>
            public const string VCenterDefault = null;
            public const string OpenStackDefault = "OpenStackDefault";
        }

        public class ProtectPurpose
        {
            /// <summary>
            /// Purpose strings passed when protected custom properties are read, one per kind of
            /// record; AzureConnection reads its custom properties with
            /// PlatformConnectionsProtectKey.
            /// </summary>
            public const string PlatformConnectionsProtectKey = "PlatformConnectionsProtectKey";
            public const string ResourceCommandsProtectKey = "ResourceCommandsProtectKey";
            public const string DeploymentRequestProtectKey = "DeploymentRequestProtectKey";
            public const string BackupsProtectKey = "BackupsProtectKey";
        }


        public const string RegisteredServiceName = "selbelix-vconnect";
        public const string ServiceType = "VirtualMachine";

        /// <summary>
        /// These are properties, not constants: each get reads EventLogLogger at call time, so the
        /// value always agrees with that class.
        /// </summary>
        public static string AppName
        {
            get { return EventLogLogger.AppName; }
        }

        public static string AppSource
        {
            get { return EventLogLogger.AppSource; }
        }

        public static string EventLogName
        {
            get { return EventLogLogger.EventLogName; }
        }

        /// <summary>
        /// HTTP header names compare case-insensitively, so these lower-case names match however a
        /// client capitalises them.
        /// </summary>
        public const string VConnectRequestHeader_UserName = "x-vconnect-username";
        public const string VConnectRequestHeader_UserRoles = "x-vconnect-userroles";

        /// <summary>
        /// Key to show detailed Stack Trace and Exception info on service exceptions
        /// </summary>
        public const string ShowStackTraceInUI = "ShowStackTraceInUI";

        /// <summary>
        /// Default url for vconnect admin console extension. Actual url under tenant will be mgmtConsoleUrl + "/<custom-name>"
        /// </summary>
        public const string AdminExtensionUrlBase = "VConnectAdminExtension";
        /// <summary>
        /// The content folder name is separate from AdminExtensionUrlBase and does not follow the
        /// same text.
        /// </summary>
        public const string AdminExtensionContentFolderBase = "SelbeLixVConnectAdmin";

        /// <summary>
        /// Default url for vconnect tenant console extension. Actual url under tenant will be tenantConsoleUrl + "/<custom-name>"
        /// </summary>
        public const string TenantExtensionUrlBase = "VConnectTenantExtension";
        public const string TenantExtensionContentFolderBase = "SelbeLixTenant";

        /// <summary>
        /// Product Feature names
        /// </summary>
        public const string CoreFeature = "Core";

        /// <summary>
        /// Product Feature name for disabling VM creation in tenant
        /// </summary>
        public const string TenantVMCreationDisabledFeature = "VMCreateDisabled";

        /// <summary>
        /// ProductFeatures gives BackupFeature for Veeam connections and CommvaultBackupFeature for
        /// Commvault ones.
        /// </summary>
        public const string BackupFeature = "Backup";
        public const string CommvaultBackupFeature = "CommvaultConnect";

        /// <summary>
        /// VMwareBackupFeature and HyperVBackupFeature hold the same text as VMwareVMPlatform and
        /// HyperVVMPlatform, so a bare "VMware" or "Hyper-V" string does not show which meaning it
        /// carries.
        /// </summary>
        public const string VMwareBackupFeature = "VMware";
        public const string HyperVBackupFeature = "Hyper-V";
        public const string VMCloudBackupFeature = "VMCloud";
        public const string CommonFeature = "Common";


        public const string XaaSConnectFeature = "XaaSConnect";
        public const string XaaSConnectionLabel = "XaaSConnectionLabel";

        public const string VMwareNotConnectedErrorCode = "Core_BaseCmdlet_NotConnectedError";

        /// <summary>
        /// Name of a settings group; the three keys that follow share its Billing prefix.
        /// </summary>
        public const string BillingSettingsGorup = "UsageAndBilling";
        public const string BillingApiEndpoint = "BillingApiEndpoint";
        public const string BillingApiKey = "BillingApiKey";
        public const string BillingApiSecret = "BillingApiSecret";
        // Custom VM sizes are named "C-<cores>Cores-<memory>MB" (AddComputeInstance); a standard one is shown as its name, cores and memory.
        public const string PrefixVMSize = "C-";
        /// <summary>
        /// The lower-case "cores" and "mb" match size text only if the case is the same or the
        /// comparison ignores case; PrefixStandardSize below writes "Cores" and "MB".
        /// </summary>
        public const string ProvidersAzure = "cores";
        public const string PatternToReplaceForMemoryMb = "mb";
        /// <summary>
        /// string.Format(PrefixStandardSize, "A1", 1, 1792) gives "A1: CPU=1 Cores. Memory=1792
        /// MB."
        /// </summary>
        public const string PrefixStandardSize = "{0}: CPU={1} Cores. Memory={2} MB.";
        // The billing meter value of a false or unknown setting.
        public const string InvalidValue = "0";

        /// <summary>
        /// Same endpoint, key and secret layout as the billing settings, under its own group name.
        /// </summary>
        public const string HybrSettingsGroup = "HybrSettings";
        public const string HybrApiEndpoint = "HybrApiEndpoint";
        public const string HybrApiKey = "HybrApiKey";
        public const string HybrApiSecret = "HybrApiSecret";
        public const string HybrServiceNotificationEventSource = "HybrServiceNotificationEventSource";

        public const string ServiceNotificationQueueSasUriSetting = "ServiceNotificationQueueSasUri";

        public const string MASSettingsGroup = "MASSettings";
        public const string LastUsageId = "LastUsageId";

        public const string DeploymentRequestSettingsGroup = "DeploymentRequestSettingsGroup";

        public const string AdditionalSettingsGroupName = "AdditionalSettings";
        public const string GuacamoleServerSettingsGroup = "GuacamoleServerSettingsGroup";
        public const string IsComputeInstanceSliderEnabled = "IsComputeInstanceSliderEnabled";
        public const string MemorySliderIncrementValue = "MemorySliderIncrementValue";
        public const string MemorySliderMaximumValue = "MemorySliderMaximumValue";
        public const string MemorySliderMinimumValue = "MemorySliderMinimumValue";
        public const string CpuCoresMaximumValue = "CpuCoresMaximumValue";
        public const string IsRequestManagementWorkflowsEnabled = "IsRequestManagementWorkflowsEnabled";
        public const string IsWorkflowOperationsEnabled = "IsWorkflowOperationsEnabled";
        public const string DefaultParamSpecNames = "DefaultParamSpecNames";
        /// <summary>
        /// Unlike the other keys around it, the value differs from the name: it ends in
        /// "Selection".
        /// </summary>
        public const string DefaultComputeInstanceSizes = "DefaultComputeInstanceSizeSelection";
        public const string IsHideTenantResourceGroupTab = "IsHideTenantResourceGroupTab";
        public const string IsHideTenantResourceTemplateTab = "IsHideTenantResourceTemplateTab";
        public const string IsHideTenantDeploymentsTab = "IsHideTenantDeploymentsTab";
        public const string IsAllowTenantToRetryDeployment = "IsAllowTenantToRetryDeployment";
        public const string IsAllowTenantToUpdateDeploymentParams = "IsAllowTenantToUpdateDeploymentParams";
        public const string IsUseUtcTimeZone = "IsUseUtcTimeZone";
        public const string IsUse24HrTimeFormat = "IsUse24HrTimeFormat";
        public const string IsHideTenantDeploymentRequestsTab = "IsHideTenantDeploymentRequestsTab";
        public const string IsHideTenantNetworksTab = "IsHideTenantNetworksTab";
        public const string AdminSubscriptionsForUser = "AdminSubscriptionsForUser";
        public const string IsListNetworksFromResourceConfigs = "IsListNetworksFromResourceConfigs";
        public const string IsCalculateDeploymentRequestCostEstimationEnabled = "IsCalculateDeploymentRequestCostEstimationEnabled";
        public const string DeploymentRequest_CoreUnitDisplayName = "DeploymentRequest_CoreUnitDisplayName";
        public const string DeploymentRequest_MemoryUnitType = "DeploymentRequest_MemoryUnitType";
        public const string IsAllowDocumentUploadInDeploymentRequest = "IsAllowDocumentUploadInDeploymentRequest";
        public const string IsAllowDocumentUploadInServiceRequest = "IsAllowDocumentUploadInServiceRequest";

        /// <summary>
        /// Hide dropdown for compute instance size, as well as VM size dropdown in deployment request form.  
        /// If both these dropdowns is displayed, then box should allow them to enter CPU/Memory (while not allowing custom size)
        /// </summary>
        public const string IsAllowCustomSizeInDeploymentRequest = "IsAllowCustomSizeInDeploymentRequest";
        public const string IsShowVMExpiryFeatureSettings = "IsShowVMExpiryFeatureSettings";
        public const string IsShowVMDecommissionFeatureSettings = "IsShowVMDecommissionFeatureSettings";
        public const string SupportedFileFormatsToUpload = "SupportedFileFormatsToUpload";

        public const string IsVMCreationFollowWorkflow = "IsVMCreationFollowWorkflow";

        public const string AvailableLatestVersion = "AvailableLatestVersion";

        /// <summary>
        /// SMTP setting to send Email notifications
        /// </summary>
        public const string MailNotificationSettingsGroup = "MailNotificationSettingsGroup";
        /// <summary>
        /// Key names for the mail settings; SMTPPassword is only the name the password is stored
        /// under.
        /// </summary>
        public const string SMTPHost = "SMTPHost";
        public const string SMTPPort = "SMTPPort";
        public const string SMTPIsUseSSL = "SMTPIsUseSSL";
        public const string SMTPUserId = "SMTPUserId";
        public const string SMTPPassword = "SMTPPassword";
        public const string IsConfigureSmtpSettings = "IsConfigureSmtpSettings";

        #region OneFS

        public const string OneFSPath = "ifs";

        public const string OneFSClusterUrl = "OneFSClusterUrl";

        #endregion

        #region Guacamole

        /// <summary>
        /// GuacSecurity and GuacIgnoreCertificate are dotted lower-case names, unlike the other
        /// keys here, and must be used exactly as written.
        /// </summary>
        public const string IsGuacamoleServerEnabled = "IsGuacamoleServerEnabled";
        public const string GuacamoleServerUrl = "GuacamoleServerUrl";
        public const string GuacamoleProperties = "GuacamoleProperties";
        public const string GuacamoleServerSecurityKey = "GuacamoleServerSecurityKey";
        public const string GuacamoleDefaultProperties = "GuacamoleDefaultProperties";
        public const string GuacSecurity = "guac.security";
        public const string GuacIgnoreCertificate = "guac.ignore-cert";
        public const string UserName = "UserName";
        public const string Password = "Password";
        public const string RDP = "RDP";
        public const string SSH = "SSH";

        #endregion

        #region LicenseWarning

        public const string IsShowRequestTrialLicense = "IsShowRequestTrialLicense";

        public const string IsShowExtendTrialLicense = "IsShowExtendTrialLicense";
        public const string IsShowLicenseWarning = "IsShowLicenseWarning";
        public const string LicenseRemainingDays = "LicenseRemainingDays";
        public const string LicenseWarning = "LicenseWarning";

        public const string IsLicenseExpired = "IsLicenseExpired";
        public const string IsLicenseInvalidated = "IsLicenseInvalidated";

        #endregion

        #region VMPlatform connections

        /// <summary>
        /// ProductFeatures returns these names for Azure, SPF VM cloud, AWS and OpenStack
        /// connections.
        /// </summary>
        public const string AzureConnectFeature = "AzureConnect";
        public const string SpfVmCloudConnectFeature = "SpfVmCloudConnect";
        public const string AwsConnectFeature = "AwsConnect";
        public const string OpenStackConnectFeature = "OpenStackConnect";

        #endregion

        #region Connectors
        /// <summary>
        /// WindowsServerFeature and SqlServerFeature appear in ProductFeatures;
        /// ServiceRequestFeature and RequestManagementServiceFeature do not.
        /// </summary>
        public const string ServiceRequestFeature = "ServiceRequest";
        public const string WindowsServerFeature = "WindowsServerConnect";
        public const string SqlServerFeature = "SqlServerConnect";
        public const string RequestManagementServiceFeature = "RequestManagementService";

        #endregion

        #region VM Platform (deletion of vm based on the platform active in the subscription)

        public const string VMwareVMPlatform = "VMware";
        public const string HyperVVMPlatform = "Hyper-V";

        #endregion

        /// <summary>
        /// Maps nine connection types to feature names; VCenter maps to CoreFeature and Veeam to
        /// BackupFeature. Looking up a type that is not listed makes the indexer throw
        /// KeyNotFoundException, so TryGetValue is needed for other types. The map is built once
        /// when the class first initialises, and a duplicate key here would throw at that moment
        /// and break every later use of the class. The field is readonly, but the dictionary can
        /// still be changed, and Dictionary is only safe for concurrent reads.
        /// </summary>
        public static readonly Dictionary<ConnectionTypeEnum, string> ProductFeatures =
            new Dictionary<ConnectionTypeEnum, string>()
            {
                {ConnectionTypeEnum.VCenter, CoreFeature},
                {ConnectionTypeEnum.Azure, AzureConnectFeature},
                {ConnectionTypeEnum.SpfVmCloud, SpfVmCloudConnectFeature},
                {ConnectionTypeEnum.Aws, AwsConnectFeature},
                {ConnectionTypeEnum.OpenStack, OpenStackConnectFeature},
                {ConnectionTypeEnum.Veeam, BackupFeature},
                {ConnectionTypeEnum.Commvault, CommvaultBackupFeature},
                {ConnectionTypeEnum.WindowsServer,WindowsServerFeature },
                { ConnectionTypeEnum.SqlServer, SqlServerFeature }
            };

        public const string IsilonOneFsFeature = "IsilonOneFs";
        public const string DataDomainFeature = "DataDomain";

        public const string SystemCenterService = "systemcenter";

        /// <summary>
        /// Patterns that parameter defaults are checked against, by index.
        /// </summary>
        public const int RegexIndexDigits = 0;
        /// <summary>
        /// RegexIndexDigits is the position of the digits pattern in RegexList, so a new pattern
        /// needs its own index matching its position. "^\d+$" accepts one or more digits and
        /// nothing else: "250" matches, while "" and "25a" do not. In .NET, \d also accepts other
        /// Unicode digits, and $ also matches before a final newline, so "250\n" matches too.
        /// </summary>
        public static readonly string[] RegexList = { @"^\d+$" };


        /// <summary>
        /// Network card addressing modes, then adapter type names. "Vmxnet" is a prefix of
        /// "Vmxnet3" and part of "EnhancedVmxnet", so only exact comparison tells these apart.
        /// </summary>
        public const string NICCardUseDHCP = "UseDhcp";
        public const string NICCardUseStaticIP = "UseStaticIP";
        public const string NetAdaptore1000 = "e1000";
        public const string NetAdaptorVmxnet3 = "Vmxnet3";
        public const string NetAdaptorFlexible = "Flexible";
        public const string NetAdaptorVmxnet = "Vmxnet";
        public const string NetAdaptorEnhancedVmxnet = "EnhancedVmxnet";

        /// <summary>
        /// "vmSize" starts in lower case, unlike IsVMNameComputed.
        /// </summary>
        public const string VMSizeParam = "vmSize";
        public const string IsVMNameComputedParam = "IsVMNameComputed";

        public const string ComputeInstanceCustomCategory = "Custom";

        public const string ConnectionIncorrectCredentialsErrorMessage = "Incorrect UserNamePassword";

        /// <summary>
        /// Deployment template file names: create and delete templates for Azure, VMware, SPF, AWS
        /// EC2 and OpenStack, plus migrate, general and network templates. The VMware constants
        /// point to files whose names start with "VCenter".
        /// </summary>
        public const string DeployAzureVMTemplateFileName = "AzureStandAloneVMCreateTemplate.json";
        public const string DeleteAzureVMTemplateFileName = "AzureStandAloneVMDeleteTemplate.json";
        public const string MigrateAzureVMTemplateFileName = "MigrateVirtualMachineTemplate.json";
        public const string DeployGeneralAzureVMTemplateFileName = "GeneralArmDeploymentTemplate.json";
        public const string DeployVMwareVMTemplateFileName = "VCenterStandAloneVMCreateTemplate.json";
        public const string DeleteVMwareVMTemplateFileName = "VCenterStandAloneVMDeleteTemplate.json";
        public const string VCenterMigrateVMBetweenSubscriptionsTemplateFileName = "VCenterMigrateVMBetweenSubscriptionsTemplate.json";
        public const string DeploySpfVMTemplateFileName = "SpfStandAloneVMCreateTemplate.json";
        public const string DeleteSpfVMTemplateFileName = "SpfStandAloneVMDeleteTemplate.json";
        public const string DeployAwsEC2VMTemplateFileName = "AwsEC2StandAloneVMCreateTemplate.json";
        public const string DeleteAwsEC2VMTemplateFileName = "AwsEC2StandAloneVMDeleteTemplate.json";
        public const string DeployOpenStackVMTemplateFileName = "OpenStackStandAloneVMCreateTemplate.json";
        public const string DeleteOpenStackVMTemplateFileName = "OpenStackStandAloneVMDeleteTemplate.json";
        public const string DeployVMwareNetworkTemplateFileName = "VCenterVirtualNetworkCreateTemplate.json";
        public const string DeploySpfNetworkTemplateFileName = "SpfVirtualNetworkCreateTemplate.json";
        public const string DeployAzureNetworkTemplateFileName = "AzureVirtualNetworkCreateTemplate.json";

        public const string AssetEncryptionReason = "EncryptedAsset-a1e9baa6-80b0-4492-8f6e-351d5d11da78";

        /// <summary>
        /// Display text with a space, unlike CreateNetworkTemplate beside it.
        /// </summary>
        public const string CloneVM = "Clone VM";
        public const string CreateNetworkTemplate = "CreateNetworkTemplate";

        public const string UnknownComputeInstanceName = "Unknown";

        /// <summary>
        /// Custom property keys a VM found by the platform sync is recorded with (the folder, pool
        /// and path keys are the ones VMConfigData and VMwareVMLocation read), and the licence
        /// quota its platform's VM count is checked against.
        /// </summary>
        public const string VMPropertyParentResourcePool = "ResourcePoolName";
        public const string VMPropertyParentFolder = "FolderName";
        public const string VMPropertyRootFolderPath = "RootFolderPath";
        public const string VMPropertyVMPathName = "VMPathName";
        public const string VMPropertyVMAssetId = "VMAssetId";
        public const string VMPropertyAzureLocation = "Location";
        public const string VMPropertyRuntimeDevicePrefix = "StorageGB";
        public const string PlatformLicenseFeatureName = "MaxVMs";

        // Backup schedule operations and the states they set.
        public const string Enable = "Enable";
        public const string Disable = "Disable";
        public const string Enabled = "Enabled";
        public const string Disabled = "Disabled";

        /// <summary>
        /// Custom property naming what a VM template was published by, and the template parameter
        /// holding the CPU socket count (VMTemplateDefsService).
        /// </summary>
        public const string PublishedByProperty = "PublishedBy";
        public const string NumCPUSocketsParam = "NumCPUSockets";

        // Deployment requests (AdminTenantCommonController.VMStateAndDeploymentRequests): messages, the creator of system
        // requests, and the purpose their stored template is protected under.
        public const string DeploymentRequestExistsWithSameName = "A deployment request with the same name already exists.";
        /// <summary>
        /// ResourceGroupDoesNotExist takes the group as {0} and the subscription as {1}:
        /// string.Format(ResourceGroupDoesNotExist, "rg1", "sub1") gives "The resource group 'rg1'
        /// does not exist in subscription 'sub1'.". ResourceGroupNotExistErrMsg takes only the
        /// group.
        /// </summary>
        public const string ResourceGroupDoesNotExist = "The resource group '{0}' does not exist in subscription '{1}'.";
        public const string ResourceGroupNotExistErrMsg = "The resource group '{0}' does not exist.";
        public const string TemplateJsonMissingErrMsg = "The deployment template is missing.";
        public const string WorkflowNotEnabled = "Request management workflows are not enabled.";
        public const string DefaultSystemAdmin = "System";
        public const string VMDeploymentEncryptionDesc = "VMDeployment";

        // The folder, under the application's folder, that IIS website assessments write their reports to (AssessmentController).
        public const string AssessmetStorage = "Assessments";

        /// <summary>Licence features named after the portal navigation they open (TenantController.ResourceGroupsAndAzure's user and resource groups).</summary>
        public class LicensedNavigationHierarchyNames
        {
            public const string CyrenexXAndCyrenexVirtualRecoveryFeatures = "CyrenexXAndCyrenexVirtualRecoveryFeatures";
        }
    }
}
