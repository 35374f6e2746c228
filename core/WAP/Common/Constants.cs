namespace SelbeLix.WAP.Common
{
    /// <summary>
    /// Names shared by the WAP extensions.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Output keys of the VM network settings step.
        /// </summary>
        public static class NetworkDetailsKeys
        {
            public const string NicSettings = "NicSettings";
        }

        /// <summary>
        /// vCenter datastore choice: the subscription connection's custom property listing the
        /// datastores (JSON) its VMs go to, and the VM's custom property holding the chosen one.
        /// </summary>
        public const string DataStoreCustomProperty = "DataStores";
        public const string StorageDetailsCustomProperty = "StorageDetails";

        /// <summary>
        /// VM template parameters naming the datastore (DATASTORE_ID) and, with no datastore
        /// named, the datastore cluster to take one from (CloudOfferingServiceName).
        /// </summary>
        public static class TemplateParamNames
        {
            public const string DATASTORE_ID = "DataStoreName";
        }

        public static class TaskParameters
        {
            public const string CloudOfferingServiceName = "DataStoreCluster";
        }

        public static class ErrorMessages
        {
            public const string NoEligibleDataStoreFound = "No datastore has the {0} GB of free space the VM needs.";
        }

        /// <summary>
        /// App settings naming the organisations' API settings table (base64 of its SAS address), region and
        /// service instance; the same settings the billing side's OrgApiSettingsManager reads.
        /// </summary>
        public static class Settings
        {
            public const string ServiceProviderName = "HybrOrgSettingsStorageConnection";
            public const string RegionName = "HybrRegion";
            public const string ServiceInstanceName = "HybrServiceInstance";
        }

        /// <summary>
        /// Log levels of a VM's operation log entry (UpdateVMConfigLastOperation's logLevel).
        /// </summary>
        public const string OperationStepErrored = "ERROR";
        public const string OperationStepInprogress = "INFO";

        /// <summary>
        /// Names of the product settings and features the vConnect API reports (ProductLicenseService);
        /// each value is the name of the setting, feature or HttpContext item.
        /// </summary>
        public const string ExpirationValidityDays = "ExpirationValidityDays";
        public const string FEATURE_AUTO_CLOUD_PROTECT = "FEATURE_AUTO_CLOUD_PROTECT";
        public const string ConnectedUserInfo = "ConnectedUserInfo";
        public const string ALLOWED_VM_MEMORY_SLIDER_INCREMENT_VALUE = "ALLOWED_VM_MEMORY_SLIDER_INCREMENT_VALUE";
        public const string ALLOWED_VM_MEMORY_SLIDER_MAX_VALUE = "ALLOWED_VM_MEMORY_SLIDER_MAX_VALUE";
        public const string ALLOWED_VM_MEMORY_SLIDER_MIN_VALUE = "ALLOWED_VM_MEMORY_SLIDER_MIN_VALUE";
        public const string ADMIN_SUBSCRIPTIONS = "ADMIN_SUBSCRIPTIONS";
        public const string LICENSE_EXPIRATION_DATE = "LICENSE_EXPIRATION_DATE";
        public const string EXPIRATION_SETTING_EXPIRED = "EXPIRATION_SETTING_EXPIRED";
        public const string HAS_LICENSE_EXPIRED = "HAS_LICENSE_EXPIRED";
        public const string LICENSE_EXPIRATION_MESSAGE = "LICENSE_EXPIRATION_MESSAGE";
        public const string IsLicenseExpired = "IsLicenseExpired";
        public const string IS_LICENSE_VALID = "IS_LICENSE_VALID";
        public const string SUCCESS_RESULT = "Success";

        public const string SHOW_ALL_PRODUCT_LOGOS_ON_APPLIANCE_TOP_MENU_BAR = "SHOW_ALL_PRODUCT_LOGOS_ON_APPLIANCE_TOP_MENU_BAR";
        public const string USE_SELBELIX_LOGO_ON_APPLIANCE = "USE_SELBELIX_LOGO_ON_APPLIANCE";
        public const string DisableUnsupportedFeatures = "DisableUnsupportedFeatures";
        public const string USE_SELBELIX_LOGO_FOR_INSTALLED_PLATFORM_IF_ONLY_ONE_PLATFORM_IS_INSTALLED = "USE_SELBELIX_LOGO_FOR_INSTALLED_PLATFORM_IF_ONLY_ONE_PLATFORM_IS_INSTALLED";
        public const string ENABLE_ADVANCE_FEATURES = "ENABLE_ADVANCE_FEATURES";
        public const string HIDE_UNSUPPORTED_INFORMATION = "HIDE_UNSUPPORTED_INFORMATION";
        public const string DISABLE_CLOUD_AGGREGATION = "DISABLE_CLOUD_AGGREGATION";
        public const string UNSUPPORTED_FEATURES_DISABLED_ON_FAILED_VALIDATION = "UNSUPPORTED_FEATURES_DISABLED_ON_FAILED_VALIDATION";
        public const string UNSUPPORTED_FEATURES_DISABLED_ON_EXPIRATION = "UNSUPPORTED_FEATURES_DISABLED_ON_EXPIRATION";
        public const string IS_BACKUP_INTEGRATION_ENABLED = "IS_BACKUP_INTEGRATION_ENABLED";
        public const string ALLOW_ALTERNATE_DATA_CENTER = "ALLOW_ALTERNATE_DATA_CENTER";
        public const string IS_LAUNCH_FROM_SERVICE_PLANS_VM_ENABLED = "IS_LAUNCH_FROM_SERVICE_PLANS_VM_ENABLED";
        public const string ALLOW_PARTIAL_TEMPLATE_SELECTION = "ALLOW_PARTIAL_TEMPLATE_SELECTION";
        public const string ENABLE_NONCLOUD_INFRASTRUCTURE_SHOWBACK = "ENABLE_NONCLOUD_INFRASTRUCTURE_SHOWBACK";
        public const string DISABLE_CERTIFICATE_VALIDATION = "DISABLE_CERTIFICATE_VALIDATION";
        public const string IS_BACKUP_INTEGRATION_FOR_HOST_PLATFORM_ENABLED = "IS_BACKUP_INTEGRATION_FOR_HOST_PLATFORM_ENABLED";
        public const string IsUseSubscriptionNameForLaunchingVM = "IsUseSubscriptionNameForLaunchingVM";
        public const string IsAllowFilterVsphereSubscriptions = "IsAllowFilterVsphereSubscriptions";
        public const string ADD_SAME_LAUNCH_VM_SUBSCRIPTION_NAME = "ADD_SAME_LAUNCH_VM_SUBSCRIPTION_NAME";
        public const string DisableRegisterOrchestratorToStack = "DisableRegisterOrchestratorToStack";
        public const string HIDEWARNINGWHENFIERWALLNOTENABLED = "HIDEWARNINGWHENFIERWALLNOTENABLED";
        public const string SHOWTENANTRANDSTORAGEQLIST = "SHOWTENANTRANDSTORAGEQLIST";
        public const string SHOWQUOTAWARNINGLEVEL = "SHOWQUOTAWARNINGLEVEL";
        public const string VCAG_HA_SERVICE_CONFIGURED = "VCAG_HA_SERVICE_CONFIGURED";
        public const string ENABLE_EMPTY_ADD_VDISK_FLOW = "ENABLE_EMPTY_ADD_VDISK_FLOW";
        public const string SHOW_ERROR_CLOUDCONNECTION_DEPLOYEMENT_FAILURE = "SHOW_ERROR_CLOUDCONNECTION_DEPLOYEMENT_FAILURE";
        public const string ENABLE_GCP_PRICING_XML = "ENABLE_GCP_PRICING_XML";
        public const string IS_METERING_ENABLED = "IS_METERING_ENABLED";
        public const string ENABLE_AWS_DEFAULT_POLICY_VALIDATION = "ENABLE_AWS_DEFAULT_POLICY_VALIDATION";
        public const string DISABLE_ADVANCED_PROTECTION_INPUT_OPTIONS = "DISABLE_ADVANCED_PROTECTION_INPUT_OPTIONS";
        public const string DisableTenantGroupVMListSyncOnTemplateCreation = "DisableTenantGroupVMListSyncOnTemplateCreation";
        public const string EnableCDRPagination = "EnableCDRPagination";
        public const string DISABLE_FAASPOLICY_MENU = "DISABLE_FAASPOLICY_MENU";
        public const string DISABLE_UPDATE_NOTIFICATION = "DISABLE_UPDATE_NOTIFICATION";
        public const string ENABLEINSTANCEINFO = "ENABLEINSTANCEINFO";
        public const string HIDE_PROTECTION_SECURITYGROUP_FOR_NON_DEFAULT_VPC = "HIDE_PROTECTION_SECURITYGROUP_FOR_NON_DEFAULT_VPC";
        public const string DISABLE_RESTORE_TO_DIFFERENT_REGION = "DISABLE_RESTORE_TO_DIFFERENT_REGION";
        public const string IS_OPTIONAL_LOADING_ENABLED = "IS_OPTIONAL_LOADING_ENABLED";
        public const string ENABLE_CUSTOM_PRIVATEKEY_INPUT_DEFAULT_VALUE = "ENABLE_CUSTOM_PRIVATEKEY_INPUT_DEFAULT_VALUE";
        public const string DEFAULT_USE_SUBSCRIPTIONNAME_IN_DRFIREWALL = "DEFAULT_USE_SUBSCRIPTIONNAME_IN_DRFIREWALL";
        public const string DISABLE_INCLUDE_ALL_DISKS_AND_NIC = "DISABLE_INCLUDE_ALL_DISKS_AND_NIC";
        public const string HIDE_VMINFO_FROM_POLICY_PAGE = "HIDE_VMINFO_FROM_POLICY_PAGE";
        public const string IS_LEGACY_AUTH = "IS_LEGACY_AUTH";
        public const string ENABLE_WAP_UPDATE_NOTIFICATION = "ENABLE_WAP_UPDATE_NOTIFICATION";
        public const string DISABLE_ALL_REST_SERVICES = "DISABLE_ALL_REST_SERVICES";
        public const string DISABLE_OLD_STACKTAB_OPERATIONS = "DISABLE_OLD_STACKTAB_OPERATIONS";

        public const int ExpirationValidityDaysDefault = 7;
        public const string ExpirationCheckNone = "None";

        public const string EXPIRATION_MESSAGE_LICENSE_EXPIRED = "The license has expired. Features will be disabled after {0}.";
        public const string EXPIRATION_MESSAGE_LICENSE_EXPIRED_AFTER_BUFFER_PERIOD = "The license has expired.";
        public const string EXPIRATION_MESSAGE_LICENSE_EXPIRES_TODAY = "The license expires today.";
        public const string EXPIRATION_MESSAGE_LICENSE_EXPIRES_IN = "The license expires in {0} days.";

        /// <summary>
        /// Sub-features of FEATURE_AUTO_CLOUD_PROTECT, one per enabled backup kind.
        /// </summary>
        public static class FeatureAutoCloudProtectSubSetting
        {
            public const string VMWARE = "VMWARE";
            public const string HYPER_V = "HYPER_V";
            public const string COMMSERVE_HYPER_V_VMWARE = "COMMSERVE_HYPER_V_VMWARE";
        }

        // VM grid sort columns (the grid's names) and the VMConfigSubscription paths they sort by.
        public const string VMNameUIProp = "VMName";
        public const string HostingPhysicalServerUIProp = "HostingPhysicalServer";
        public const string PublicIpAddressUIProp = "PublicIpAddress";
        public const string IpGeographyUIProp = "IpGeography";
        public const string OperatingSystemUIProp = "OperatingSystem";
        public const string AdminEmailUIProp = "AdminEmail";
        public const string EnabledUIProp = "Enabled";
        public const string VMConfigProp = "VMConfig";
        public const string SubUIProp = "Sub";
        public const string VMConfigDataVMRuntimeProp = "VMConfig.VMRuntime";
        public const string VMNameProp = "VMName";
        public const string VMConfigCustomPropertiesStringProp = "CustomPropertiesString";
        public const string IpAddressProp = "IpAddress";
        public const string GuestFullNameProp = "GuestFullName";
        public const string AdminIdProp = "AdminId";
        public const string CurrentStateProp = "CurrentState";
        public const string VMConfigComputeInstanceProp = "ComputeInstance";
        public const string SortPropertyMappingNotFoundForGivenProperty = "No sort mapping for the grid property ";
        public const string MemSlider = "MemSlider";
        /// <summary>
        /// Tenant command permissions added to a subscription's stored ones when missing (SubscriptionPermissionsHelper).
        /// </summary>
        public static class Commands
        {
            public const string ModifyVMMaxIOPerformance = "ModifyVMMaxIOPerformance";
        }
        public const string OverallQuotaForSubscriptionFmt = "The subscription may have at most {0} networks.";
        public const string DuplicateNetworkFmt = "A network with this name already exists in subscription {0}.";
        // Keys of a coded operation's script result: the id and name of the resource it made.
        public const string CodedOp_RRId = "RRId";
        public const string CodedOp_RRName = "RRName";

        /// <summary>
        /// Names of a vConnect quota plan's merged settings (QuotasService.GetQuotaSettings).
        /// </summary>
        public const string TenantOperations = "TenantOperations";
        public const string ConnectionDetails = "ConnectionDetails";

        /// <summary>
        /// A plan's quota value ids and merged entries to the subscription quota keys SubscriptionQuotaUpdater reads.
        /// </summary>
        public static readonly System.Collections.Generic.Dictionary<string, string> QuotaSettingsMap = new System.Collections.Generic.Dictionary<string, string>
        {
            { "Cores", "Cores" },
            { "MemoryMB", "MemoryMB" },
            { "TotalVMCount", "TotalVMCount" },
            { "StorageGB", "StorageGB" },
            { "TotalBackupJobsQuota", "TotalBackupJobsQuota" },
            { "RestorePointsPerBackupQuota", "RestorePointsPerBackupQuota" },
            { "SnapshotsPerVMQuota", "SnapshotsPerVMQuota" },
            { "TotalNetworksQuota", "TotalNetworksQuota" },
            { TenantOperations, "TenantOperationCommands" },
            { ConnectionDetails, "PlatformConnections" }
        };

        /// <summary>
        /// vConnect configuration: the note shown when the additional settings must be
        /// entered again, the words that mark a setting as secret, and the app setting that allows
        /// updating and initialising the database from the API.
        /// </summary>
        public const string AdditionalSettingsReconfigurationMessage = "The additional settings could not be read with the current database settings; please enter them again.";
        public const string Password = "Password";
        public const string Secret = "Secret";
        public const string EnableUpateAndInitDbActionKey = "EnableUpateAndInitDbAction";

        /// <summary>
        /// A deployment request's approval form (AdminTenantCommonController.RequestWorkflows): the request
        /// definition it is filed under, the parameter types whose fields are not plain text, the
        /// expiry fields, and the call log and error texts.
        /// </summary>
        public const string MachineRequestDefinition = "MachineRequestDefinition";
        public const string MachineRequestDefinitionId = "MachineRequestDefinitionId";
        public const string Role = "Role";
        public const string AzurePortalLinks = "AzurePortalLinks";
        public const string AzureRmPortal = "AzureRmPortal";
        public const string AzureStorageLinks = "AzureStorageLinks";
        public const string ExpirationPeriod = "ExpirationPeriod";
        public const string CurrentExpirationTime = "CurrentExpirationTime";
        public const string CreateRequestSuccessMessage = "The approval request was created.";
        public const string CreateRequestErrorMessage = "The approval request could not be created.";
        public const string CreateRequestErrorMessageDetails = "The approval request could not be created: {0}";
        public const string FailedToGetUserPropertiesForAnnotations = "Reading the user's properties for the request annotations failed: {0}";
        public const string FailedToGetExpirationData = "Reading the request's expiration period failed: {0}";
    }
}
