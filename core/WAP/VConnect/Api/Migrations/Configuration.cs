/*
 * Entity Framework migrations configuration for VConnectDataContext, whose Seed runs after
 * migrations and fills the database with defaults. Seed first seeds compute instances and applies
 * a data fix. It then writes the current schema version into AppSettings and queues each default
 * setting only where its key is missing. After saving, it calls the context's extension methods
 * for roles, a wildcard user identity, default resource groups and their roles, a backup
 * connection and workflow operations, in that order. Settings are only added when absent, so
 * values that users have changed survive reruns. The version row is overwritten on every run.
 */
namespace SelbeLix.WAP.VConnect.Api.Migrations
{
    using SelbeLix.WAP.VConnect.Api.Data;
    using SelbeLix.WAP.VConnect.Api.DataContext;
    using System;
    using System.Data.Entity;
    using System.Data.Entity.Migrations;
    using System.Linq;

    public sealed class Configuration : DbMigrationsConfiguration<VConnectDataContext>
    {
        /// <summary>
        /// Stored as text in the CurrentConfiguredDBVersion setting each time Seed runs.
        /// </summary>
        public const int CurrentDbVersion = 119;

        public Configuration()
        {
            //Disable initializer
            Database.SetInitializer<VConnectDataContext>(null);
            // Null initializers stop Entity Framework from creating or checking the database when
            // a context is first used. This is set both for this context type and for DbContext,
            // which leaves schema changes to migrations.
            Database.SetInitializer<DbContext>(null);
            // The chain in this folder can't run from an empty database (RemoveVSphereConnectionId's embedded script is
            // not in the source); the schema comes from Model/ModelSchema, which EF wrote from the model.
            MigrationsNamespace = typeof(Model.ModelSchema).Namespace;
        }

        protected override void Seed(VConnectDataContext context)
        {
            // Captured once, so the version row gets a single timestamp. The other settings each
            // take their own DateTime.UtcNow in GetSettingDataToAdd.
            var utcNow = DateTime.UtcNow;

            // These two calls run before the settings below. Anything they leave pending on the
            // context is committed by the SaveChanges further down.
            new ComputeInstancesSeeder(context).SeedDefaultComputeInstances();

            context.FixExpandDiskSizeParamOptionsForDbVersion77();

            // AddOrUpdate matches on Key and Group together, so on a rerun the existing version
            // row is updated with the current version, user and time instead of gaining a second
            // row.
            context.AppSettings.AddOrUpdate(
             a => new { a.Key, a.Group },
             new AppSettingData { Group = "VersionSettings", Key = "CurrentConfiguredDBVersion", Value = CurrentDbVersion.ToString(), UpdatedByUser = "VConnect Configuration Seed", LastUpdatedTime = utcNow }
            );

            // The group names sort settings into sections. AddSettingIfNotExists moves an existing
            // key into the group given here if the key currently sits in another group.
            var miscGroup = "MiscSettings";
            var additionalSettingsGroup = "AdditionalSettings";
            var usageAndBillingGroup = "UsageAndBilling"; 
            var mailNotificationSettingsGroup = "MailNotificationSettingsGroup";
            var requestManagementSettingsGroup = "RequestManagementSettings";
            var deploymentRequestSettingsGroup = "DeploymentRequestSettingsGroup"; 
            var serviceRequestSettingsGroup = "ServiceRequestSettingsGroup";
            var masSettingsGroup = "MASSettings"; 
            var guacamoleServerSettingsGroup = "GuacamoleServerSettingsGroup";
            var hybrSettingsGroup = "HybrSettings";

            // All values are strings: flags are "true" or "false" and numbers are decimal text
            // such as "720", so readers must parse them.
            AddSettingIfNotExists(context, miscGroup, "UsageTrackerEnabled", "true");
            AddSettingIfNotExists(context, miscGroup, "UsageTrackerUploadIntervalMinutes", "720");
            AddSettingIfNotExists(context, miscGroup, "BackupStatusUpdaterScheduledTaskTimeInterval", "20");
            AddSettingIfNotExists(context, miscGroup, "IsBackupSchedulesMigrated", "false");
            AddSettingIfNotExists(context, miscGroup, "IsRestorePointsMigrated", "false");
            AddSettingIfNotExists(context, miscGroup, "AutoRemoveNotFoundVMs", "false");
            // A comma-separated list of name:label pairs.
            AddSettingIfNotExists(context, miscGroup, "CustomPropertiesToDisplay", "Description:Description,Expiration:Expiration");
            AddSettingIfNotExists(context, miscGroup, "IsCreateResourcePoolPerTenant", "false");
            AddSettingIfNotExists(context, miscGroup, "IsDisableTenantVMCreation", "false");
            AddSettingIfNotExists(context, miscGroup, "IsAutoSyncSubscriptionAssets", "false");
            AddSettingIfNotExists(context, miscGroup, "IsSyncVMsOnSubFolder", "false");
            AddSettingIfNotExists(context, miscGroup, "IsDeleteVMsOnSubscriptionDelete", "false");
            AddSettingIfNotExists(context, miscGroup, "IsHideVMNameInputFieldForTenants", "false");
            AddSettingIfNotExists(context, miscGroup, "IsHideCpuAndMemoryInputFieldForTenants", "false");
            AddSettingIfNotExists(context, miscGroup, "IsComputeInstanceSliderEnabled", "false");
            AddSettingIfNotExists(context, miscGroup, "MemorySliderIncrementValue", "256");
            AddSettingIfNotExists(context, miscGroup, "MemorySliderMinimumValue", "256");
            AddSettingIfNotExists(context, miscGroup, "MemorySliderMaximumValue", "2000");
            AddSettingIfNotExists(context, miscGroup, "CpuCoresMaximumValue", "64");
            // An empty string is the default for settings that have no value until someone
            // configures them.
            AddSettingIfNotExists(context, miscGroup, "DefaultParamSpecNames", "");
            AddSettingIfNotExists(context, miscGroup, "DefaultComputeInstanceSizeSelection", "");
            AddSettingIfNotExists(context, miscGroup, "IsHideTenantResourceGroupTab", "false");
            AddSettingIfNotExists(context, miscGroup, "IsHideTenantResourceTemplateTab", "false");
            AddSettingIfNotExists(context, miscGroup, "IsHideTenantDeploymentsTab", "false");
            AddSettingIfNotExists(context, miscGroup, "IsAllowTenantToRetryDeployment", "false");
            AddSettingIfNotExists(context, miscGroup, "IsShowVMExpiryFeatureSettings", "false");
            AddSettingIfNotExists(context, miscGroup, "IsShowVMDecommissionFeatureSettings", "false");
            AddSettingIfNotExists(context, miscGroup, "IsUseUtcTimeZone", "true");
            AddSettingIfNotExists(context, miscGroup, "IsUse24HrTimeFormat", "false");
            AddSettingIfNotExists(context, miscGroup, "IsHideTenantDeploymentRequestsTab", "false");
            AddSettingIfNotExists(context, miscGroup, "IsHideTenantNetworksTab", "false");
            AddSettingIfNotExists(context, miscGroup, "IsSelectDataStoreUsingRealFreeSpace", "true");
            AddSettingIfNotExists(context, miscGroup, "IsListNetworksFromResourceConfigs", "false");
            AddSettingIfNotExists(context, miscGroup, "IsEnableAzureStorageClient", "true");
            AddSettingIfNotExists(context, miscGroup, "IsAutoSuspendIdleVM", "false");
            AddSettingIfNotExists(context, miscGroup, "AutoSuspendIdleVMIntervalMinutes", "120");
            // The threshold is decimal text with a dot, so it must be parsed with a culture that
            // uses a dot as its decimal separator.
            AddSettingIfNotExists(context, miscGroup, "AutoSuspendIdleVMCPUThreshold", "0.5");
            AddSettingIfNotExists(context, miscGroup, "DurationForPersistingUsageRecords", "60");
            AddSettingIfNotExists(context, miscGroup, "XaaSConnectionLabel", "Custom");
            AddSettingIfNotExists(context, miscGroup, "VMwareVimSignedAssemblyLocation", "");
            AddSettingIfNotExists(context, miscGroup, "DeploymentsTempFilesPath", "");
            AddSettingIfNotExists(context, miscGroup, "IsSyncRealTimeComputeInstance", "false");
            AddSettingIfNotExists(context, masSettingsGroup, "LastUsageId", "0");

            // Takes the application's base directory at the moment Seed first adds the key. Later
            // runs leave the stored path unchanged, even if the application moves.
            AddSettingIfNotExists(context, additionalSettingsGroup, "ScriptsFolder", AppDomain.CurrentDomain.BaseDirectory);
            AddSettingIfNotExists(context, additionalSettingsGroup, "ArmTemplateScriptsFolderPath", AppDomain.CurrentDomain.BaseDirectory);
            AddSettingIfNotExists(context, additionalSettingsGroup, "StorageConnectionString", "");
            AddSettingIfNotExists(context, additionalSettingsGroup, "AvailableLatestVersion", "");

            AddSettingIfNotExists(context, usageAndBillingGroup, "BillingApiEndpoint", "");
            AddSettingIfNotExists(context, usageAndBillingGroup, "BillingApiKey", "");
            AddSettingIfNotExists(context, usageAndBillingGroup, "BillingApiSecret", "");
            // Comma-separated meter names with no spaces between them. Once stored, the value is
            // never reset by the seed.
            AddSettingIfNotExists(context, usageAndBillingGroup, "BillingMeterNames", "STORAGE_DiskSizeProvisioned-Average,CPU_CPUAllocationCount-Average,MEMORY_MemoryAllocated-Average");
            AddSettingIfNotExists(context, usageAndBillingGroup, "BillingPropertyNames", "");

            AddSettingIfNotExists(context, mailNotificationSettingsGroup, "SMTPHost", "");
            AddSettingIfNotExists(context, mailNotificationSettingsGroup, "SMTPPort", "");
            AddSettingIfNotExists(context, mailNotificationSettingsGroup, "SMTPIsUseSSL", "");
            AddSettingIfNotExists(context, mailNotificationSettingsGroup, "SMTPUserId", "");
            AddSettingIfNotExists(context, mailNotificationSettingsGroup, "SMTPPassword", "");

            AddSettingIfNotExists(context, requestManagementSettingsGroup, "UserPropertiesForAnnotations", "");
            AddSettingIfNotExists(context, requestManagementSettingsGroup, "IsVMCreationFollowWorkflow", "false");
            AddSettingIfNotExists(context, requestManagementSettingsGroup, "IsWorkflowOperationsEnabled", "false");
            AddSettingIfNotExists(context, deploymentRequestSettingsGroup, "IsAllowTenantToUpdateDeploymentParams", "false");
            AddSettingIfNotExists(context, deploymentRequestSettingsGroup, "IsCalculateDeploymentRequestCostEstimationEnabled", "false");
            AddSettingIfNotExists(context, deploymentRequestSettingsGroup, "DeploymentRequest_CoreUnitDisplayName", "Cores");
            AddSettingIfNotExists(context, deploymentRequestSettingsGroup, "DeploymentRequest_MemoryUnitType", "MB");
            AddSettingIfNotExists(context, deploymentRequestSettingsGroup, "ApprovalRequestsForPastDays", "8");
            AddSettingIfNotExists(context, deploymentRequestSettingsGroup, "DeploymentRequestDefaultCustomParams", "");
            AddSettingIfNotExists(context, deploymentRequestSettingsGroup, "IsAllowDocumentUploadInDeploymentRequest", "false");
            AddSettingIfNotExists(context, deploymentRequestSettingsGroup, "IsAllowCustomSizeInDeploymentRequest", "false");
            AddSettingIfNotExists(context, deploymentRequestSettingsGroup, "SupportedFileFormatsToUpload", ".pdf");
            AddSettingIfNotExists(context, deploymentRequestSettingsGroup, "IsAllowParallelDeploymentForDeploymentRequest", "false");
            AddSettingIfNotExists(context, serviceRequestSettingsGroup, "IsAllowDocumentUploadInServiceRequest", "false");

            AddSettingIfNotExists(context, guacamoleServerSettingsGroup, "IsGuacamoleServerEnabled", "false");
            AddSettingIfNotExists(context, guacamoleServerSettingsGroup, "GuacamoleServerUrl", "");
            // A comma-separated list of property names. The default properties below are a JSON
            // object that uses two of these names.
            AddSettingIfNotExists(context, guacamoleServerSettingsGroup, "GuacamoleProperties", "guac.ignore-cert,guac.security,guac.username,guac.password");
            AddSettingIfNotExists(context, guacamoleServerSettingsGroup, "GuacamoleServerSecurityKey", "");
            // Stored as JSON text; the escaped quotes here become plain quotes in the saved value.
            AddSettingIfNotExists(context, guacamoleServerSettingsGroup, "GuacamoleDefaultProperties", "{\"guac.ignore-cert\":true,\"guac.security\":\"rdp\"}");

            AddSettingIfNotExists(context, hybrSettingsGroup, "HybrApiEndpoint", string.Empty);
            AddSettingIfNotExists(context, hybrSettingsGroup, "HybrApiKey", string.Empty);
            AddSettingIfNotExists(context, hybrSettingsGroup, "HybrApiSecret", string.Empty);
            AddSettingIfNotExists(context, hybrSettingsGroup, "HybrServiceNotificationEventSource", "TrisulApi");
            AddSettingIfNotExists(context, hybrSettingsGroup, "ServiceNotificationQueueSasUri", string.Empty);

            // Commits the queued settings and any other pending changes before the extension
            // methods below run, so any of those methods that reads settings finds the new rows.
            context.SaveChanges();

            // The remaining steps run in this fixed order against the same context after the save.
            context.SeedRolesToDb();

            context.AddWildCardUserIdentity();

            context.AddDefaultResourceGroups();

            context.AddDefaultResourceGroupRoles();

            context.AddBackupConnectionFromSettingsTab();

            context.AddDefaultWorkFlowOperations();
        }

        /// <summary>
        /// Adds a setting only when no row has the key. An existing row keeps its value and is only
        /// moved into the given group, with its time refreshed. Each key must be passed only once
        /// per run: the lookup queries the database and does not see rows added earlier in the same
        /// run, so the unique index on Key would reject a second insert at SaveChanges.
        /// </summary>
        private void AddSettingIfNotExists(VConnectDataContext context, string group, string key, string value)
        {
            AppSettingData setting = context.AppSettings.SingleOrDefault(s => s.Key == key);
            if (setting == null)
            {
                AppSettingData data = GetSettingDataToAdd(group, key, value);
                context.AppSettings.Add(data);
            }
            else if (setting.Group != group)
            {
                // Only the group and time change; the stored value stays as the user last set it.
                setting.Group = group;
                setting.LastUpdatedTime = DateTime.UtcNow;
            }
        }

        private AppSettingData GetSettingDataToAdd(string group, string key, string value)
        {
            // Rows created by the seed record "VConnect Configuration Seed" as their user, the
            // same as the version row.
            var data = new AppSettingData
            {
                Group = group,
                Key = key,
                Value = value,
                UpdatedByUser = "VConnect Configuration Seed",
                LastUpdatedTime = DateTime.UtcNow
            };
            return data;
        }
    }
}
