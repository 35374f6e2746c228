/*
 * Reads and writes the context's workflow-operation rows and its grouped key/value app settings
 * through Entity Framework, and configures the model mapping for this partial context. Most
 * setting accessors go through GetAppSetting, which finds one row by group and key, then parse the
 * stored string and fall back to a fixed default when the row is missing. Update helpers create
 * the row on first use and then save it at once, so each call is its own SaveChanges. Encrypted
 * values are protected and unprotected with the same purpose string, "AdditionalSettings", and a
 * value written under one purpose only reads back under that same purpose. The static helpers at
 * the end turn Entity Framework exceptions and connection strings into plain strings.
 */
namespace SelbeLix.WAP.VConnect.Api.DataContext
{
    using Data;


    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Data.SqlClient;
    using Common;
    using SelbeLix.WAP.Common;
    using System.Data.Entity;
    using System.Data.Entity.ModelConfiguration.Conventions;

    using DataContracts;
    using Common.Data;
    using SelbeLix.WAP.VConnect.DataContracts.Email;
    using ApiClient.DataContracts;
    using System.Data.Entity.Infrastructure;
    using System.Data.Entity.Validation;
    using Persistence.Sql;
    using SelbeLix.WAP.VConnect.DataContracts.WorkFlowOperations;
    using SelbeLix.WAP.VConnect.Persistence.Sql.Data.Workflows;


    using SelbeLix.Operations.Persistence.Sql;
    using Public.Contracts;
    using SelbeLix.WAP.VConnect.DataContracts.Quota;

    public partial class VConnectDataContext
    {
        // Ops

        public bool DeleteWorkFlowOperation(WorkFlowOperation operation)
        {
            // Looks up the stored row by id; the passed object only supplies the id and is not
            // itself attached or changed.
            var missingOperation = WorkFlowOperations.FirstOrDefault(x => x.WorkFlowOperationId == operation.WorkFlowOperationId);
            // The row is only flagged as deleted and stamped, not removed from the table, so it
            // still appears in WorkFlowOperations queries that do not filter on IsDeleted.
            if (missingOperation != null && missingOperation.WorkFlowOperationId > 0)
            {
                missingOperation.IsDeleted = true;
                missingOperation.UpdatedDate = DateTime.UtcNow;
                this.SaveChanges();
                return true;
            }
            return false;
        }
        public void AddDefaultWorkFlowOperations()
        {
            // AFTER ADDING NEW OPERATION, MAKE SURE TO CREATE UPGRADE SCRIPT FOR INSERTING THE OPERATIONS TO ALREADY EXISTING DBS.

            List<WorkFlowOperation> defaultOperations = new List<WorkFlowOperation>();

            // The two built-in operations are created as not user-defined and enabled;
            // AddOperationIfNotExists skips any whose operation already has a row, so calling this
            // on every start adds nothing twice.
            defaultOperations.Add(CreateWorkFlowOperationObject(WorkFlowOperationsEnum.ResetAdminPassword, isUserDefined: false, isEnabled: true, isDeleted: false));
            defaultOperations.Add(CreateWorkFlowOperationObject(WorkFlowOperationsEnum.Provision, isUserDefined: false, isEnabled: true, isDeleted: false));

            foreach (var operation in defaultOperations)
            {
                AddOperationIfNotExists(operation);
            }
        }
        /// <summary>
        /// Builds an unsaved entity whose display name is the enum member's name, e.g. Provision
        /// gives "Provision".
        /// </summary>
        private WorkFlowOperation CreateWorkFlowOperationObject(WorkFlowOperationsEnum wfOperationEnum, bool isUserDefined, bool isEnabled, bool isDeleted)
        {
            return new WorkFlowOperation()
            {
                Operation = wfOperationEnum,
                IsUserDefinedOperation = isUserDefined,
                IsEnabled = isEnabled,
                IsDeleted = isDeleted,
                OperationDisplayName = wfOperationEnum.ToString()
            };
        }
        private void AddOperationIfNotExists(WorkFlowOperation workFlowOperation)
        {
            // Matches by operation name compared in lower case rather than by id, so an existing
            // row counts even if it was created separately with another id.
            var ret = WorkFlowOperations.Where(x => x.Operation.ToString().ToLower() == workFlowOperation.Operation.ToString().ToLower())?.ToList();
            if (ret?.Count == 0)
            {
                // Passes a one-item list to AddWorkFlowOperations, which does the actual insert.
                AddWorkFlowOperations(new List<WorkFlowOperation>() { workFlowOperation });
            }
        }

        public VConnectDataContext()
        {
            // Passing null disables Entity Framework's database initializer for both this context
            // type and DbContext, so opening the context never creates or migrates the schema.
            Database.SetInitializer<VConnectDataContext>(null);
            Database.SetInitializer<DbContext>(null);
        }

        string _connectionString;
        /// <summary>
        /// The connection string is kept for ContextKey; only this constructor sets it, and the
        /// parameterless one leaves it null.
        /// </summary>
        public VConnectDataContext(string connectionString)
            : base(connectionString)
        {
            _connectionString = connectionString;
            Database.SetInitializer<VConnectDataContext>(null);
        }

        // Database context key, used to associate job records with a particular database. 
        // Useful when building integration/unit tests that run across multiple databases.
        string _contextKey;
        /// <summary>
        /// Computed lazily on first read and then cached for the life of the instance.
        /// </summary>
        public string ContextKey
        {
            get
            {
                if (string.IsNullOrEmpty(_contextKey))
                {
                    // Example: "Data Source=srv1;Initial Catalog=vc;User ID=app" gives
                    // "srv1-vc-app".
                    _contextKey = GetContextKeyFromConnectionString(_connectionString);
                }
                return _contextKey;
            }
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Without pluralizing, tables are named after the entity classes as they stand, e.g.
            // AppSettingData maps to a table of that name, not a plural form.
            modelBuilder.Conventions.Remove<PluralizingTableNameConvention>();

            base.OnModelCreating(modelBuilder);

            // VM Runtime / Config data is a one-to-zero-or-one relationship
            modelBuilder.Entity<VMRuntimeData>().HasRequired(p => p.VMConfig).WithOptional();

            // Marking RowVersion as a row version makes it a concurrency token: if the row changed
            // in the database since it was loaded, SaveChanges throws DbUpdateConcurrencyException
            // instead of overwriting it.
            modelBuilder.Entity<VMConfigData>().Property(s => s.RowVersion).IsRowVersion();
            modelBuilder.Entity<IpAddressPoolData>().Property(s => s.RowVersion).IsRowVersion();
            modelBuilder.Entity<IpAddressRangeData>().Property(s => s.RowVersion).IsRowVersion();
            modelBuilder.Entity<IpAddressAllocationData>().Property(s => s.RowVersion).IsRowVersion();
            modelBuilder.Entity<DeploymentData>().Property(s => s.RowVersion).IsRowVersion();
            modelBuilder.Entity<OperationData>().Property(s => s.RowVersion).IsRowVersion();

            // Overrides the default class-named table for this entity only.
            modelBuilder.Entity<VMTemplateDefData>().ToTable("UITemplateDefs");
        }

        public DbSet<AppSettingData> AppSettings { get; set; }

        public IEnumerable<IAppSettingData> GetAppSettings(string settingsGroup)
        {
            // The loop decrypts values on tracked entities and takes the plaintext as their
            // unchanged state, so a later SaveChanges writes only values a caller changes.
            var settings = AppSettings.Where(s => s.Group == settingsGroup).ToList();

            // Decrypt any encrypted values and map to the common settings data 
            foreach (AppSettingData setting in settings)
            {
                // Unlike GetAppSettingsInfo, there is no empty-value check here, so every row
                // flagged as encrypted goes to Unprotect.
                if (setting.IsEncrypted)
                {
                    setting.Value = DataProtector.Unprotect(setting.Value, "AdditionalSettings");
                    Entry(setting).State = EntityState.Unchanged;
                }
            }
            return settings;
        }

        public SmtpSettings GetSmtpAppSettings(string settingsGroup)
        {
            // ToDictionary throws ArgumentException if the group holds two rows with the same key.
            var appSettings = GetAppSettingsInfo(settingsGroup).ToDictionary(s => s.Key, s => s.Value);
            var emailSettingsType = new SmtpSettings();
            emailSettingsType.SetProperties(appSettings);
            return emailSettingsType;
        }

        public IEnumerable<AppSettingInfo> GetAppSettingsInfo(string settingsGroup)
        {
            // The first ToList runs the query in the database; the AppSettingInfo constructor call
            // is then made in memory, since LINQ to Entities cannot translate a constructor that
            // takes arguments.
            var settings = AppSettings.Where(s => s.Group == settingsGroup).ToList().Select(s => new AppSettingInfo(s)).ToList();

            // Decrypt any encrypted values and map to the common settings data 
            foreach (AppSettingInfo setting in settings)
            {
                // Null or empty values are left as they are instead of being passed to Unprotect.
                if (!string.IsNullOrEmpty(setting.Value) && setting.IsEncrypted)
                {
                    setting.Value = DataProtector.Unprotect(setting.Value, "AdditionalSettings");
                }
            }
            return settings;
        }

        public IAppSettingData GetAppSetting(string settingsGroup, string key)
        {
            // Returns null when no row matches and throws InvalidOperationException if more than
            // one does; the value is returned as stored, so an encrypted setting comes back still
            // protected.
            return AppSettings.SingleOrDefault(s => (s.Group == settingsGroup && s.Key == key));
        }

        public void AddAppSetting(IAppSettingData setting)
        {
            // The setting is wrapped in a new entity and saved at once; its value is stored as
            // given, with no encryption applied here.
            AppSettings.Add(new AppSettingData(setting));
            SaveChanges();
        }

        /// <summary>
        /// Returns the tracked entity, whose Value holds the protected text when isEncrypted is
        /// true, not the plaintext passed in.
        /// </summary>
        public IAppSettingData AddOrUpdateAppSetting(string settingsGroup, string key, string value, bool isEncrypted, string user = "admin")
        {
            var setting = AppSettings.SingleOrDefault(s => (s.Group == settingsGroup && s.Key == key));
            if (setting != null)
            {
                // Rewrites the value and the encryption flag together, so a value can switch
                // between plain and protected in one call.
                setting.Value = isEncrypted ? DataProtector.Protect(value, "AdditionalSettings") : value;
                setting.IsEncrypted = isEncrypted;
                setting.LastUpdatedTime = DateTime.UtcNow;
                setting.UpdatedByUser = user;
            }
            else
            {
                setting = new AppSettingData
                {
                    Group = settingsGroup,
                    Key = key,
                    Value = isEncrypted ? DataProtector.Protect(value, "AdditionalSettings") : value,
                    IsEncrypted = isEncrypted,
                    LastUpdatedTime = DateTime.UtcNow,
                    UpdatedByUser = user
                };

                AppSettings.Add(setting);
            }

            SaveChanges();
            return setting;
        }
        public bool IsUsageTrackerEnabled()
        {
            // A missing row means enabled, but a row whose value does not parse as a bool gives
            // false, since TryParse writes false on failure.
            var setting = GetAppSetting(MiscSettingsGroupName, UsageTrackerEnabledSetting);
            var isUsageTrackerEnabled = true;
            if (setting != null)
            {
                bool.TryParse(setting.Value, out isUsageTrackerEnabled);
            }
            return isUsageTrackerEnabled;
        }

        public string UsageTrackerUrl()
        {
            var setting = GetAppSetting(MiscSettingsGroupName, UsageTrackerUrlSetting);
            // A built-in URL is used when the row is missing or its value is empty.
            var url = "https://usage-tracker.example/api/Usage";
            if (setting != null && !string.IsNullOrEmpty(setting.Value))
                url = setting.Value;

            return url;
        }

        public TimeSpan UsageTrackerUploadInterval()
        {
            var setting = GetAppSetting(MiscSettingsGroupName, UsageTrackerUploadIntervalMinutesSetting);
            var intervalTimeSpan = TimeSpan.FromHours(12);
            // 12 hours is 720 minutes; a missing row keeps 720, while a row that does not parse as
            // an int yields 0 because TryParse writes 0 on failure.
            int intervalMinutes = (int)TimeSpan.FromHours(12).TotalMinutes;
            if (setting != null)
            {
                int.TryParse(setting.Value, out intervalMinutes);
            }

            // Example: a stored "90" gives a 1 hour 30 minute interval.
            intervalTimeSpan = TimeSpan.FromMinutes(intervalMinutes);
            return intervalTimeSpan;
        }

        public DateTime UsageTrackerLastUploadAttemptedTimestamp()
        {
            var setting = GetAppSetting(MiscSettingsGroupName, UsageTrackerLastUploadAttemptedTimeSetting);
            // With no row, the result is about a year in the past, so callers see the last attempt
            // as long ago; an unparseable value gives DateTime.MinValue.
            var timestamp = DateTime.UtcNow - TimeSpan.FromDays(360);
            if (setting != null)
            {
                DateTime.TryParse(setting.Value, out timestamp);
            }
            return timestamp;
        }

        public void UpdateUsageTrackerLastUploadAttemptedTimestamp(DateTime timestamp)
        {
            var setting = GetAppSetting(MiscSettingsGroupName, UsageTrackerLastUploadAttemptedTimeSetting);
            if (setting == null)
            {
                // LastUpdatedTime and UpdatedByUser are set only when the row is first created;
                // later updates change only Value.
                var setting2 = new AppSettingData
                {
                    Group = MiscSettingsGroupName,
                    Key = UsageTrackerLastUploadAttemptedTimeSetting,
                    UpdatedByUser = "VConnect System",
                    LastUpdatedTime = DateTime.UtcNow
                };

                AppSettings.Add(setting2);
                setting = setting2;
            }
            // ToString and the DateTime.TryParse in the reader both use the current culture, so
            // the round trip relies on both running under the same culture; the Kind of the value
            // is not stored.
            setting.Value = timestamp.ToString();
            SaveChanges();
        }

        public int GetCurrentConfiguredDBVersion()
        {
            var setting = GetAppSetting(VersionSettingsGroupName, CurrentConfiguredDBVersionSetting);
            // -1 means no version row exists; a row that does not parse gives 0 instead.
            int currentVersion = -1;
            if (setting != null)
            {
                int.TryParse(setting.Value, out currentVersion);
            }

            return currentVersion;
        }

        public void UpdateCurrentConfiguredDBVersion(int newDBVersion)
        {
            var setting = GetAppSetting(VersionSettingsGroupName, CurrentConfiguredDBVersionSetting);
            if (setting == null)
            {
                var setting2 = new AppSettingData
                {
                    Group = VersionSettingsGroupName,
                    Key = CurrentConfiguredDBVersionSetting,
                    UpdatedByUser = "VConnect System",
                    LastUpdatedTime = DateTime.UtcNow
                };

                AppSettings.Add(setting2);
                setting = setting2;
            }
            // Stored as the decimal string, e.g. 7 becomes "7", which
            // GetCurrentConfiguredDBVersion reads back.
            setting.Value = newDBVersion.ToString();
            SaveChanges();
        }

        private bool ConvertAppSettingValueToBool(string groupName, string keyName)
        {
            var setting = GetAppSetting(groupName, keyName);
            // A missing row gives false, so every flag read through this overload defaults to off.
            return setting != null && ConvertAppSettingValueToBool(setting.Value);
        }

        public bool ConvertAppSettingValueToBool(string value)
        {
            bool result = false;
            if (value != null)
            {
                // bool.TryParse accepts "true" or "false" in any letter case, with surrounding
                // whitespace; anything else, such as "1" or "yes", leaves the result false.
                bool.TryParse(value, out result);
            }
            return result;
        }

        public bool IsDisableTenantVMCreation()
        {
            return ConvertAppSettingValueToBool(MiscSettingsGroupName, IsDisableTenantVMCreationSetting);
        }

        public bool IsHideTenantResourceGroupTab()
        {
            return ConvertAppSettingValueToBool(MiscSettingsGroupName, IsHideTenantResourceGroupTabSetting);
        }

        public bool IsHideTenantResourceTemplateTab()
        {
            return ConvertAppSettingValueToBool(MiscSettingsGroupName, IsHideTenantResourceTemplateTabSetting);
        }

        public bool IsHideTenantDeploymentsTab()
        {
            return ConvertAppSettingValueToBool(MiscSettingsGroupName, IsHideTenantDeploymentsTabSetting);
        }

        public bool IsAllowTenantToRetryDeployment()
        {
            return ConvertAppSettingValueToBool(MiscSettingsGroupName, IsAllowTenantToRetryDeploymentSetting);
        }

        public bool IsCalculateDeploymentRequestCostEstimationEnabled()
        {
            return ConvertAppSettingValueToBool(DeploymentRequestSettingsGroup, IsCalculateDeploymentRequestCostEstimationEnabledSetting);
        }

        public string GetDeploymentRequest_CoreDisplayName()
        {
            // Reads the raw stored value, which is returned as is with no parsing or default.
            return GetAppSetting(DeploymentRequestSettingsGroup, DeploymentRequest_CoreUnitDisplayName).Value;
        }

        public string GetDeploymentRequest_MemoryUnitType()
        {
            return GetAppSetting(DeploymentRequestSettingsGroup, DeploymentRequest_MemoryUnitType).Value;
        }

        public List<string> GetSupportedFileFormatsToUpload()
        {
            var supportedFormats = new List<string>();
            var settingValue = GetAppSetting(DeploymentRequestSettingsGroup, SupportedFileFormatsToUpload);
            if (settingValue != null)
            {
                // Split drops empty entries but does not trim them: "a,,b" gives ["a","b"], while
                // "a, b" gives ["a"," b"]. With no row the result is an empty list.
                supportedFormats = settingValue.Value.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            }
            return supportedFormats;
        }

        public bool IsShowVMDecommissionFeature()
        {
            return ConvertAppSettingValueToBool(MiscSettingsGroupName, IsShowVMDecommissionFeatureSettings);
        }

        public bool IsShowVMExpiryFeature()
        {
            return ConvertAppSettingValueToBool(MiscSettingsGroupName, IsShowVMExpiryFeatureSettings);
        }
        public bool IsAllowTenantToUpdateDeploymentParams()
        {
            return ConvertAppSettingValueToBool(DeploymentRequestSettingsGroup,
                IsAllowTenantToUpdateDeploymentParamsSetting);
        }

        public bool IsAllowParallelDeploymentForDeploymentRequest()
        {
            return ConvertAppSettingValueToBool(DeploymentRequestSettingsGroup,
                IsAllowParallelDeploymentForDeploymentRequestSetting);
        }

        public bool IsUseUtcTimeZone()
        {
            return ConvertAppSettingValueToBool(MiscSettingsGroupName,
                IsUseUtcTimeZoneSetting);
        }

        public bool IsUse24HrTimeFormat()
        {
            return ConvertAppSettingValueToBool(MiscSettingsGroupName,
                IsUse24HrTimeFormatSetting);
        }

        public bool IsAutoRemoveNotFoundVMs()
        {
            return ConvertAppSettingValueToBool(MiscSettingsGroupName,
                AutoRemoveNotFoundVMsSetting);
        }

        public bool IsAutoSyncSubscriptionAssets()
        {
            return ConvertAppSettingValueToBool(MiscSettingsGroupName,
                IsAutoSyncSubscriptionAssetsSetting);
        }

        public bool IsSyncVMsOnSubFolder()
        {
            return ConvertAppSettingValueToBool(MiscSettingsGroupName,
                IsSyncVMsOnSubFolderSetting);
        }

        public bool IsBackupSettingsMigrated()
        {
            return ConvertAppSettingValueToBool(MiscSettingsGroupName,
                IsBackupSettingsMigratedSetting);
        }

        public bool IsSelectDataStoreUsingRealFreeSpace()
        {
            return ConvertAppSettingValueToBool(MiscSettingsGroupName,
                IsSelectDataStoreUsingRealFreeSpaceSetting);
        }

        public void UpdateBackupSettingsToMigrated()
        {
            var setting = GetAppSetting(MiscSettingsGroupName, IsBackupSettingsMigratedSetting);
            if (setting == null)
            {
                var setting2 = new AppSettingData
                {
                    Group = MiscSettingsGroupName,
                    Key = IsBackupSettingsMigratedSetting,
                    UpdatedByUser = "VConnect System",
                    LastUpdatedTime = DateTime.UtcNow
                };

                AppSettings.Add(setting2);
                setting = setting2;
            }
            // true.ToString() writes "True", which IsBackupSettingsMigrated reads back as true.
            setting.Value = true.ToString();
            SaveChanges();
        }

        public void UpdateIsBackupSchedulesMigratedSettings()
        {
            var setting = GetAppSetting(MiscSettingsGroupName, IsBackupSchedulesMigratedSetting);
            if (setting == null)
            {
                var setting2 = new AppSettingData
                {
                    Group = MiscSettingsGroupName,
                    Key = IsBackupSchedulesMigratedSetting,
                    UpdatedByUser = "VConnect System",
                    LastUpdatedTime = DateTime.UtcNow
                };

                AppSettings.Add(setting2);
                setting = setting2;
            }
            setting.Value = true.ToString();
            SaveChanges();
        }

        public void UpdateIsRestorePointsMigratedSettings()
        {
            var setting = GetAppSetting(MiscSettingsGroupName, IsRestorePointsMigratedSetting);
            if (setting == null)
            {
                var setting2 = new AppSettingData
                {
                    Group = MiscSettingsGroupName,
                    Key = IsRestorePointsMigratedSetting,
                    UpdatedByUser = "VConnect System",
                    LastUpdatedTime = DateTime.UtcNow
                };

                AppSettings.Add(setting2);
                setting = setting2;
            }
            setting.Value = true.ToString();
            SaveChanges();
        }

        public void UpdateListTenantNetworksSetting()
        {
            // The key is written here as a literal, unlike the other settings, which use named
            // constants.
            var setting = GetAppSetting(MiscSettingsGroupName, "IsListNetworksFromResourceConfigs");
            if (setting == null)
            {
                var setting2 = new AppSettingData
                {
                    Group = MiscSettingsGroupName,
                    Key = "IsListNetworksFromResourceConfigs",
                    UpdatedByUser = "VConnect Admin",
                    LastUpdatedTime = DateTime.UtcNow
                };

                AppSettings.Add(setting2);
                setting = setting2;
            }
            // bool.TrueString is "True", the same text true.ToString() produces in the other
            // update helpers.
            setting.Value = bool.TrueString;
            SaveChanges();
        }

        #region Usage

        public int GetDurationForPersistingUsageRecords()
        {
            var setting = GetAppSetting(MiscSettingsGroupName, DurationForPersistingUsageRecords);
            // 8 is the fallback both when the row is missing and as the default argument passed to
            // TryParseInt.
            if (setting == null)
                return 8;
            else
                return setting.Value.TryParseInt(8);
        }

        #endregion

        public List<string> GetVMCustomPropertiesToDisplay()
        {
            // Unlike GetSupportedFileFormatsToUpload, a missing row gives null here rather than an
            // empty list.
            List<string> customProperties = null;

            var setting = GetAppSetting(MiscSettingsGroupName, CustomPropertiesToDisplaySetting);
            if (setting != null)
            {
                customProperties = setting.Value.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            }
            return customProperties;
        }

        public string GetDefaultParamSpecNamesFromAppsettings()
        {
            // Returns the raw stored value with no parsing or default.
            var defaultVal = GetAppSetting(MiscSettingsGroupName, DefaultParamSpecNamesSetting).Value;
            return defaultVal;
        }

        public string GetDefaultComputeInstanceSizeSelectionFromAppsettings()
        {
            var defaultVal = GetAppSetting(MiscSettingsGroupName, DefaultComputeInstanceSizeSelectionSetting).Value;
            return defaultVal;
        }

        public List<string> GetBillingMeterNames()
        {
            // Returns null when the row is missing; otherwise the comma-split names without empty
            // entries.
            List<string> billingMeterNames = null;

            var setting = GetAppSetting(BillingSettingsGroupName, BillingMeterNamesSetting);
            if (setting != null)
            {
                billingMeterNames = setting.Value.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            }
            return billingMeterNames;
        }

        public static string GetExceptionDetails(DbEntityValidationException dbValEx)
        {
            // Produces one header line per failing entity, followed by one line per property
            // error, e.g. "Entity of type 'AppSettingData' in state 'Added' has the following
            // validation errors:" then " - Property: 'Key', Error: '...'".
            var sb = new StringBuilder("DbEntityValidationException was caught. ");
            try
            {
                foreach (var validationResults in dbValEx.EntityValidationErrors)
                {
                    sb.AppendLine(string.Format("Entity of type '{0}' in state '{1}' has the following validation errors: ", validationResults.Entry?.Entity?.GetType().Name, validationResults.Entry?.State));
                    foreach (var errorInfo in validationResults.ValidationErrors)
                    {
                        sb.AppendLine(string.Format(
                            " - Property: '{0}', Error: '{1}'",
                            errorInfo.PropertyName,
                            errorInfo.ErrorMessage));
                    }
                }
            }
            catch (Exception ex)
            {
                sb.Append(string.Format("Error parsing DbEntityValidationException: '{0}'", ex));
            }
            return sb.ToString();
        }

        public static string GetExceptionDetails(DbUpdateException dbu)
        {
            var sb = new StringBuilder("DbUpdateException was caught. ");
            try
            {
                // Lists only the type name of each entry involved in the failed update, one line
                // per entry.
                foreach (var result in dbu.Entries)
                {
                    sb.AppendLine(string.Format("Type: '{0} 'was part of the problem. ", result.Entity?.GetType().Name));
                }
            }
            catch (Exception ex)
            {
                sb.Append(string.Format("Error parsing DbUpdateException: '{0}'", ex));
            }
            return sb.ToString();
        }

        public static string GetContextKeyFromConnectionString(string connectionString)
        {
            // The builder parses the string, so the parts come out the same whichever keyword
            // order or aliases the string uses; with integrated security the user part is empty,
            // e.g. "srv1-vc-".
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(connectionString);
            return $"{builder.DataSource}-{builder.InitialCatalog}-{builder.UserID}";
        }
    }
}
