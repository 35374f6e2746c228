/*
 * Reads and writes application settings rows, usage records and compute instances for this partial
 * data context. Typed getters look up one row by group and key, fall back to built-in defaults
 * when no row comes back, and parse its text into lists, ints, time spans or booleans. The bulk
 * savers turn a settings object into a key/value dictionary and compare it with the stored rows of
 * one group. They protect credential-like keys through DataProtector under the
 * "AdditionalSettings" purpose and commit once, only if something changed. Usage and
 * compute-instance members wrap DbSets: some commit at once with SaveChanges, while others only
 * stage adds for the caller to save.
 */
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.Persistence.Sql;
using SelbeLix.WAP.VConnect.Public.Contracts;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using AppSettingInfo = SelbeLix.WAP.VConnect.ApiClient.DataContracts.AppSettingInfo;
using SelbeLix.WAP.VConnect.DataContracts.Email;
using AdditionalConfigSettings = SelbeLix.WAP.VConnect.ApiClient.DataContracts.AdditionalConfigSettings;
using System.Configuration.Provider;
using SelbeLix.WAP.Common;

namespace SelbeLix.WAP.VConnect.Api.DataContext
{
    public partial class VConnectDataContext
    {
        #region Extended Application Settings

        /// <summary>
        /// Splits the comma-separated setting into names. Returns null, not an empty list, when no
        /// row is found. RemoveEmptyEntries drops blank pieces but does not trim them, so "a,,b"
        /// gives [a, b] while "a, b" gives ["a", " b"].
        /// </summary>
        public List<string> GetBillingPropertyNames()
        {
            List<string> newAttrs = null;
            var oldAttrs = GetAppSetting(BillingSettingsGroupName, BillingPropertyNamesSetting);
            if (oldAttrs != null)
            {
                newAttrs = oldAttrs.Value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            }
                            
            return newAttrs;
        }

        /// <summary>
        /// Parses the same comma-separated format as GetBillingPropertyNames. It returns null when
        /// the row is absent, so callers must handle null as well as an empty list.
        /// </summary>
        public List<string> GetUserPropertiesForAnnotations()
        {
            List<string> entries = null;
            var setting = GetAppSetting(RequestManagementSettingsGroupName, UserPropertiesForAnnotationsSetting);
            if (setting != null)
            {
                entries = setting.Value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            }

            return entries;
        }

        public string GetDeploymentRequestDefaultCustomParams()
        {
            // Reads Value straight off the returned row, with no fallback for a missing row.
            return GetAppSetting(DeploymentRequestSettingsGroup, DeploymentRequestDefaultCustomParamsSetting).Value;
        }

        public int GetApprovalRequestsForPastDaysSetting()
        {
            var setting = GetAppSetting(DeploymentRequestSettingsGroup, ApprovalRequestsForPastDays);

            if (setting == null)
            {
                // A missing row means 8 days; the same 8 is passed to TryParseInt below as its
                // fallback, so both paths share one default.
                return 8;
            }

            return setting.Value.TryParseInt(8);
        }

        public bool IsAllowCustomSizeInDeploymentRequest()
        {
            return ConvertAppSettingValueToBool(DeploymentRequestSettingsGroup, IsAllowCustomSizeInDeploymentRequestSetting);
        }

        public bool IsAllowDocumentUploadInDeploymentRequest()
        {
            return ConvertAppSettingValueToBool(DeploymentRequestSettingsGroup, IsAllowDocumentUploadInDeploymentRequestSetting);
        }

        public bool IsAllowDocumentUploadInServiceRequest()
        {
            return ConvertAppSettingValueToBool(ServiceRequestSettingsGroup, IsAllowDocumentUploadInServiceRequestSetting);
        }

        public bool IsRequestManagementWorkflowsEnabled()
        {
            return ConvertAppSettingValueToBool(RequestManagementSettingsGroupName, IsRequestManagementWorkflowsEnabledSetting);
        }

        public bool IsWorkflowOperationsEnabled()
        {
            return ConvertAppSettingValueToBool(RequestManagementSettingsGroupName, IsRMSEnabledForWorkflowOperationsSetting);
        }

        public bool IsComputeInstanceSliderEnabled()
        {
            return ConvertAppSettingValueToBool(MiscSettingsGroupName, IsComputeInstanceSliderEnabledSetting);
        }

        public bool IsHideTenantDeploymentRequestsTab()
        {
            return ConvertAppSettingValueToBool(MiscSettingsGroupName, IsHideTenantDeploymentRequestsTabSetting);
        }

        public bool IsHideTenantNetworksTab()
        {
            return ConvertAppSettingValueToBool(MiscSettingsGroupName, IsHideTenantNetworksTabSetting);
        }

        /// <summary>
        /// Returns an empty string rather than null when no row exists, so callers can use the
        /// result without a null check.
        /// </summary>
        public string GetVMwareVimSignedAssemblyLocation()
        {
            var config = GetAppSetting(MiscSettingsGroupName, VMwareVimSignedAssemblyLocation);
            if (config == null)
            {
                return "";
            }
            return config.Value;
        }

        /// <summary>
        /// The three parameterless slider getters each read one row from the Misc group and pass it
        /// to the matching overload below, which applies the default and parsing.
        /// </summary>
        public int GetMemorySliderIncrementValue()
        {
            var configured = GetAppSetting(MiscSettingsGroupName, MemorySliderIncrementValueSetting);

            return GetMemorySliderIncrementValue(configured);
        }

        public int GetMemorySliderMaximumValue()
        {
            var configured = GetAppSetting(MiscSettingsGroupName, MemorySliderMaximumValueSetting);

            return GetMemorySliderMaximumValue(configured);
        }

        public int GetMemorySliderMinimumValue()
        {
            var configured = GetAppSetting(MiscSettingsGroupName, MemorySliderMinimumValueSetting);

            return GetMemorySliderMinimumValue(configured);
        }
        /// <summary>
        /// Defaults to 64 only when no row is given. int.TryParse sets the out value to 0 when it
        /// fails, so a row holding non-numeric text yields 0, not 64; "32" yields 32.
        /// </summary>
        public int GetCpuCoresMaximumValue(IAppSettingData configured)
        {
            int result = 64; // Default value
            if(configured != null)
            {
                Int32.TryParse(configured.Value, out result);
            }
            return result;
        }

        /// <summary>
        /// The same pattern as GetCpuCoresMaximumValue: null row gives 256, "512" gives 512, and
        /// unparsable text gives 0 because TryParse overwrites result.
        /// </summary>
        public int GetMemorySliderIncrementValue(IAppSettingData configured)
        {
            int result = 256;
            if (configured != null)
            {
                int.TryParse(configured.Value, out result);
            }
            return result;
        }

        /// <summary>
        /// Null row gives 256. Unparsable text gives 0, which is then the reported minimum.
        /// </summary>
        public int GetMemorySliderMinimumValue(IAppSettingData configured)
        {
            int result = 256;
            if (configured != null)
            {
                int.TryParse(configured.Value, out result);
            }
            return result;
        }

        /// <summary>
        /// Null row gives 2000. As in the other overloads, a failed parse leaves 0 rather than the
        /// default.
        /// </summary>
        public int GetMemorySliderMaximumValue(IAppSettingData configured)
        {
            int result = 2000;
            if (configured != null)
            {
                int.TryParse(configured.Value, out result);
            }

            return result;
        }

        public bool IsCreateResourcePoolPerTenant()
        {
            return ConvertAppSettingValueToBool(MiscSettingsGroupName, IsCreateResourcePoolPerTenantSetting);
        }

        public bool IsDeleteVMsOnSubscriptionDelete()
        {
            return ConvertAppSettingValueToBool(MiscSettingsGroupName, IsDeleteVMsOnSubscriptionDeleteSetting);
        }

        public bool IsHideVMNameInputFieldForTenants()
        {
            return ConvertAppSettingValueToBool(MiscSettingsGroupName, IsHideVMNameInputFieldForTenantsSetting);
        }

        public bool IsHideCpuAndMemoryInputFieldForTenants()
        {
            return ConvertAppSettingValueToBool(MiscSettingsGroupName, IsHideCpuAndMemoryInputFieldForTenantsSetting);
        }

        public bool IsListTenantNetworksFromResourceConfigs()
        {
            // The key here is a literal string, not one of the named setting constants, and it
            // differs from the method name; renaming either side breaks the lookup.
            return ConvertAppSettingValueToBool(MiscSettingsGroupName, "IsListNetworksFromResourceConfigs");
        }

        public bool IsBackupSchedulesMigrated()
        {
            return ConvertAppSettingValueToBool(MiscSettingsGroupName, IsBackupSchedulesMigratedSetting);
        }

        public bool IsRestorePointsMigrated()
        {
            return ConvertAppSettingValueToBool(MiscSettingsGroupName, IsRestorePointsMigratedSetting);
        }

        public bool IsEnableAzureStorageClient()
        {
            return ConvertAppSettingValueToBool(MiscSettingsGroupName, IsEnableAzureStorageClientSetting);
        }

        public bool IsAutoSuspendIdleVM()
        {
            return ConvertAppSettingValueToBool(MiscSettingsGroupName, IsAutoSuspendIdleVMSetting);
        }

        /// <summary>
        /// Returns a TimeSpan built from a minute count. No row gives 12 hours; "30" gives 30
        /// minutes. The 720-minute seed in tmp does not survive a failed parse, because TryParse
        /// writes 0 into it, so unparsable text gives a zero interval.
        /// </summary>
        public TimeSpan AutoSuspendIdleVMIntervalMinutes()
        {
            var configured = GetAppSetting(MiscSettingsGroupName, AutoSuspendIdleVMIntervalMinutesSetting);
            TimeSpan result = TimeSpan.FromHours(12);
            if (configured != null)
            {
                int tmp = (int)TimeSpan.FromHours(12).TotalMinutes;
                Int32.TryParse(configured.Value, out tmp);
                result = TimeSpan.FromMinutes(tmp);
            }

            return result;
        }

        /// <summary>
        /// -1 is the value returned when no row exists. Because TryParse resets result on failure,
        /// unparsable text returns 0, not -1.
        /// </summary>
        public int AutoSuspendIdleVMCPUThreshold()
        {
            var configured = GetAppSetting(MiscSettingsGroupName, AutoSuspendIdleVMCPUThresholdSetting);
            int result = -1;
            if (configured != null)
            {
                Int32.TryParse(configured.Value, out result);
            }
            return result;
        }

        #endregion Extended Application Settings

        /// <summary>
        /// Gets the additional configuration settings.
        /// </summary>
        public IAdditionalConfigSettings GetAdditionalSettings()
        {
            // ToDictionary throws on a duplicate key, so the group must not hold two rows with the
            // same key.
            var settings = GetAppSettingsInfo("AdditionalSettings").ToDictionary(s => s.Key, s => s.Value);
            var additionalSettings = new AdditionalConfigSettings();
            additionalSettings.SetProperties(settings);
            return additionalSettings;
        }

        public IAdditionalConfigSettings GetAdditionalAndSmtpSettings()
        {
            // ToList runs the database query first, so the AppSettingInfo constructor runs in
            // memory on loaded rows, not inside the query that Entity Framework translates.
            var settings = AppSettings.Where(s => s.Group == "AdditionalSettings" || s.Group == MailNotificationSettingsGroup)
                .ToList().Select(s => new AppSettingInfo(s)).ToList();

            // Encrypted values are decrypted with the "AdditionalSettings" purpose, the same
            // purpose SaveSettings uses to protect them; a different purpose string would fail to
            // unprotect.
            foreach (var setting in settings)
            {
                if (setting.IsEncrypted)
                {
                    setting.Value = DataProtector.Unprotect(setting.Value, "AdditionalSettings");
                }
            }

            // Both groups are merged into one dictionary keyed only by Key, so a key present in
            // both the additional and the mail group makes ToDictionary throw.
            var settingsAppsettingInfo = settings
                .ToDictionary(s => s.Key,
                s => s.Value);

            var additionalSettings = new AdditionalConfigSettings();
            additionalSettings.SetProperties(settingsAppsettingInfo);

            // The same merged dictionary fills both objects; the SMTP object is then attached to
            // the additional settings and returned with it.
            var smtpSettings = new SmtpSettings();
            smtpSettings.SetProperties(settingsAppsettingInfo);
            additionalSettings.SmtpSettings = smtpSettings;
            return additionalSettings;
        }

        /// <summary>
        /// Saves the additional settings.
        /// </summary>
        /// <param name="settings">The settings.</param>
        public void SaveAdditionalSettings(ApiClient.DataContracts.AdditionalConfigSettings settings)
        {
            // Existing rows are keyed by Key so that SaveSettings can update them in place; the
            // new values come from the object's properties as strings.
            var existingSettings = GetAppSettings("AdditionalSettings").ToDictionary(s => s.Key, s => s);
            var newSettings = ObjectParser.GetPropertiesAsDict(settings);
            SaveSettings(existingSettings, newSettings, "AdditionalSettings");
        }

        public void SaveSmtpSettings(SmtpSettings settings)
        {
            // Same flow as SaveAdditionalSettings, but limited to the mail notification group. New
            // rows are created under that group, and credential keys are still protected with the
            // "AdditionalSettings" purpose.
            var existingSettings = GetAppSettings(MailNotificationSettingsGroup).ToDictionary(s => s.Key, s => s);
            var newSettings = ObjectParser.GetPropertiesAsDict(settings);
            SaveSettings(existingSettings, newSettings, MailNotificationSettingsGroup);
        }
        public string GetLicenseInvalidatedDateString()
        {
            var timestamp = GetAppSetting(MiscSettingsGroupName, LicenseInvalidatedDateSetting);
            // A missing row and a stored null both return null; null is what
            // UpdateLicenseInvalidatedDate writes for DateTime.MinValue.
            if (timestamp == null || timestamp.Value == null)
                return null;
            // Returns the decrypted text as written by timestamp.ToString(), not a parsed
            // DateTime. The caller parses it.
            return DataProtector.Unprotect(timestamp.Value, "AdditionalSettings");
        }

        public string GetAvailableProductLatestVersion()
        {
            return GetAppSetting("AdditionalSettings", AvailableLatestVersion)?.Value?? "";
        }

        /// <summary>
        /// Updates the available latest version setting.
        /// </summary>
        /// <param name="latestVersion">The latest version.</param>
        public void UpdateAvailableLatestVersionSetting(string latestVersion)
        {
            // Upsert: a missing row is created and added, then either branch gets the new value
            // and one SaveChanges.
            var setting = GetAppSetting("AdditionalSettings", AvailableLatestVersion);

            if (setting == null)
            {
                // A new row is not flagged IsEncrypted, since the version string is stored as
                // given, unprotected.
                var newSetting = new AppSettingData()
                {
                    Group = "AdditionalSettings",
                    Key = AvailableLatestVersion,
                    UpdatedByUser = "VConnect System",
                    LastUpdatedTime = DateTime.UtcNow,
                    IsEncrypted = false
                };
                AppSettings.Add(newSetting);
                // An existing row gets only a new Value; its UpdatedByUser and LastUpdatedTime
                // keep their old values.
                setting = newSetting;
            }
            
            setting.Value = latestVersion;
            SaveChanges();
        }

        /// <summary>
        /// Updates the license invalidated date.
        /// </summary>
        /// <param name="timestamp"></param>
        public void UpdateLicenseInvalidatedDate(DateTime timestamp)
        {
            var setting = GetAppSetting(MiscSettingsGroupName, LicenseInvalidatedDateSetting);

            // DateTime.MinValue clears the stored value to null. Any other time is formatted with
            // ToString, which uses the current culture, and protected with the
            // "AdditionalSettings" purpose that GetLicenseInvalidatedDateString uses to read it.
            string encryptedTimeStamp = (timestamp == DateTime.MinValue) ? null : DataProtector.Protect(timestamp.ToString(), "AdditionalSettings");
            if (setting == null)
            {
                // A new row is flagged IsEncrypted even when the value written below is null.
                var newSetting = new AppSettingData()
                {
                    Group = MiscSettingsGroupName,
                    Key = LicenseInvalidatedDateSetting,
                    UpdatedByUser = "VConnect System",
                    LastUpdatedTime = DateTime.UtcNow,
                    IsEncrypted = true
                };
                AppSettings.Add(newSetting);
                setting = newSetting;
            }

            setting.Value = encryptedTimeStamp;
            SaveChanges();
        }

        /// <summary>
        /// Compares new values with stored rows key by key and stages every change. It calls
        /// SaveChanges only once at the end, and only if at least one row was changed or added.
        /// </summary>
        public void SaveSettings(Dictionary<string, IAppSettingData> existingSettings, Dictionary<string, string> newSettings, string groupName)
        {
            bool saveRequired = false;

            foreach (var newSetting in newSettings)
            {
                var encrypted = false;

                var value = newSetting.Value;

                // Any non-null value whose key ends in "username" or "password", ignoring case, is
                // protected before comparison. For example, "SmtpUserName" and "ProxyPassword" are
                // stored encrypted, while "SmtpHost" stays plain text.
                if ((newSetting.Key.EndsWith("username", StringComparison.OrdinalIgnoreCase)
                    || newSetting.Key.EndsWith("password", StringComparison.OrdinalIgnoreCase)) && value != null)
                {
                    value = DataProtector.Protect(value, "AdditionalSettings");
                    encrypted = true;
                }

                if (existingSettings.ContainsKey(newSetting.Key))
                {
                    var setting = existingSettings[newSetting.Key];

                    // The comparison uses the value after protection, so a row is rewritten only
                    // when that text differs from what is stored.
                    if (setting.Value != value)
                    {
                        if (value != null)
                        {
                            setting.IsEncrypted = encrypted;
                            setting.Value = value;
                        }
                        else
                        {
                            // A null value clears the row and its encrypted flag instead of
                            // skipping it. This differs from SaveAppSettings, which ignores nulls.
                            setting.IsEncrypted = false;
                            setting.Value = null;
                        }
                        saveRequired = true;
                        setting.UpdatedByUser = "VConnect Admin";
                        setting.LastUpdatedTime = DateTime.UtcNow;
                    }
                }
                else
                {
                    saveRequired = true;
                    // Keys with no stored row are added to this group with their current value,
                    // even when that value is null.
                    AppSettings.Add(new AppSettingData()
                    {
                        Key = newSetting.Key,
                        Value = value,
                        IsEncrypted = encrypted,
                        Group = groupName,
                        UpdatedByUser = "VConnect Admin",
                        LastUpdatedTime = DateTime.UtcNow
                    });
                }
            }

            if (saveRequired)
            {
                SaveChanges();
            }
        }

        #region Generic methods used for settings

        public T GetAppSettings<T>() where T : class, new()
        {
            // The group name is the type's simple name; a class named ExampleSettings reads and
            // fills from group "ExampleSettings".
            var settings = GetAppSettings(typeof(T).Name)
                .ToDictionary(s => s.Key, s => s.Value);
            var result = new T();
            SetProperties(result, settings);
            return result;
        }

        public bool GetAppSettings<T>(object obj)
        {
            // The group comes from the runtime type of obj, not from T. The return value is
            // whatever ObjectParser.SetPropertiesFromDict reports.
            var settings = GetAppSettings(obj.GetType().Name)
                .ToDictionary(s => s.Key, s => s.Value);
            return SetProperties(obj, settings);
        }

        /// <summary>
        /// Persists a settings object under the group named by typeof(T).Name and returns the same
        /// instance. Nothing is encrypted, and the audit user is "Admin" rather than the "VConnect
        /// Admin" used by SaveSettings.
        /// </summary>
        public T SaveAppSettings<T>(T settings)
        {
            var saveRequired = false;

            var existingSettings = GetAppSettings(typeof(T).Name)
                .ToDictionary(s => s.Key, s => s);

            var newSettings = ObjectParser.GetPropertiesAsDict(settings);

            foreach (var newSetting in newSettings)
            {
                if (existingSettings.ContainsKey(newSetting.Key))
                {
                    //setting already exists - update it
                    var setting = existingSettings[newSetting.Key];

                    // A null new value never overwrites a stored one, so a setting cannot be
                    // cleared through this method.
                    if (setting.Value != newSetting.Value && newSetting.Value != null)
                    {
                        saveRequired = true;
                        setting.Value = newSetting.Value;
                        setting.UpdatedByUser = "Admin";
                        setting.LastUpdatedTime = DateTime.UtcNow;
                    }
                }
                else
                {
                    //settings does not exist - add it
                    saveRequired = true;
                    // New rows go through AddAppSetting and are added even when their value is
                    // null; SaveChanges runs once after the loop if anything changed.
                    AddAppSetting(new AppSettingData()
                    {
                        Key = newSetting.Key,
                        Value = newSetting.Value,
                        Group = typeof(T).Name,
                        UpdatedByUser = "Admin",
                        LastUpdatedTime = DateTime.UtcNow
                    });
                }
            }

            if (saveRequired)
            {
                SaveChanges();
            }

            return settings;
        }

        /// <summary>
        /// Thin wrapper that lets both GetAppSettings overloads share ObjectParser's
        /// dictionary-to-property mapping.
        /// </summary>
        private static bool SetProperties<T>(T obj, Dictionary<string, string> settingsIn)
        {
            return ObjectParser.SetPropertiesFromDict(obj, settingsIn);
        }

        #endregion Generic methods used for settings

        #region Miscellaneous Methods

        public bool IsSyncRealTimeComputeInstance()
        {
            return ConvertAppSettingValueToBool(MiscSettingsGroupName, IsSyncRealTimeComputeInstanceSetting);
        }
        #endregion Miscellaneous Methods

        #region IVConnectOpsProviderRepository
        #region Usage
        /// <summary>
        /// These DbSets back the usage queries below; the filter overloads pass expressions over
        /// the interface type to the query provider.
        /// </summary>
        public DbSet<RawUsageData> RawUsages { get; set; }

        public DbSet<UsageRecordData> UsageRecords { get; set; }

        public DbSet<UsageReportingAuditLogData> UsageReportingAuditLogs { get; set; }

        public IEnumerable<IRawUsageData> GetRawUsages()
        {
            // ToList loads the whole table into memory, so for large tables callers should use the
            // filtered overload.
            return RawUsages.ToList();
        }

        public IEnumerable<IRawUsageData> GetRawUsages(System.Linq.Expressions.Expression<Func<IRawUsageData, bool>> filter)
        {
            return RawUsages.Where(filter).ToList();
        }

        /// <summary>
        /// Finds a usage row that is still open, meaning its UsageEndTime is null, for the VM
        /// config. It returns null when none is open.
        /// </summary>
        public IRawUsageData GetLastRawUsage(long vmConfigId)
        {
            return RawUsages.FirstOrDefault(ru => ru.VMConfigId == vmConfigId && ru.UsageEndTime == null);
        }

        public int GetRawUsagesCount(System.Linq.Expressions.Expression<Func<IRawUsageData, bool>> filter)
        {
            return RawUsages.Count(filter);
        }

        /// <summary>
        /// Only stages the add; the caller must call SaveChanges. AddUsageRecord, by contrast,
        /// commits immediately.
        /// </summary>
        public void AddRawUsage(IRawUsageData rawUsageData)
        {
            RawUsages.Add(new RawUsageData(rawUsageData));
        }

        public void AddUsageRecord(IUsageRecordData usageRecord)
        {
            UsageRecords.Add(new UsageRecordData(usageRecord));
            SaveChanges();
        }

        /// <summary>
        /// Returns the minimum LastProcessedUsageTime over non-deleted subscriptions, so usage is
        /// resumed from the subscription that is furthest behind. The result is null when no
        /// subscription has a value.
        /// </summary>
        public DateTime? GetLastProcessedBillingUsageTime()
        {
            //fetch the earliest time that processed usage for any subscription
            return Subscriptions
                .Where(s => !s.IsDeleted)
                .Select(s => s.LastProcessedUsageTime)
                .Min();
        }

        /// <summary>
        /// All records are staged first and committed with a single SaveChanges, so one call writes
        /// the whole batch together.
        /// </summary>
        public void AddUsageRecords(IEnumerable<IUsageRecordData> usageRecords)
        {
            foreach (var usageRecord in usageRecords)
            {
                UsageRecords.Add(new UsageRecordData(usageRecord));
            }
            SaveChanges();
        }

        /// <summary>
        /// Staged only; nothing is written until the context's next SaveChanges. Timestamp records
        /// when the entry was logged, while UsageForTime holds the hour being processed.
        /// </summary>
        public void AddUsageAuditLog(string subscriptionId, DateTime theUtcHourToProcess, string serviceType, bool isSuccess, string message)
        {
            UsageReportingAuditLogs.Add(new UsageReportingAuditLogData()
            {
                SubscriptionId = subscriptionId,
                UsageForTime = theUtcHourToProcess,
                UsageType = serviceType,
                IsSuccess = isSuccess,
                Message = message,
                Timestamp = DateTime.UtcNow,
            });
        }


        public void PurgeUsageRecords()
        {
            try
            {
                // The retention count comes from GetDurationForPersistingUsageRecords.
                var usageRecordsRetentionDays = GetDurationForPersistingUsageRecords();
                // The cutoff is truncated to midnight UTC by .Date below. With 30 days of
                // retention at 15:00 today, rows are deleted only if both EndTime and StartTime
                // fall before 00:00 of the day 30 days ago.
                var cutOffDateTime = (DateTime.UtcNow - TimeSpan.FromDays(usageRecordsRetentionDays));

                // The database name is taken from the open connection and placed in the SQL text.
                // The cutoff is passed as the {0} parameter that ExecuteSqlCommand binds.
                string sqlText = "delete from [" + (this.Database.Connection.Database) + "].[dbo].UsageRecords "
                    + "where EndTime < {0} and "
                    + "StartTime < {0}";

                this.Database.ExecuteSqlCommand(sqlText, cutOffDateTime.Date);
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed, so callers get no exception and no sign that
                // nothing was deleted.
                EventLogLogger.LogError("Error purging usage data: {0}", ex);
            }
        }
        #endregion Usage

        #region ComputeInstance
        public DbSet<ComputeInstanceData> ComputeInstances { get; set; }

        public DbSet<ComputeInstanceGroupData> ComputeInstanceGroups { get; set; }

        /// <summary>
        /// Copies the input into a new entity with created and updated times in UTC. It commits
        /// immediately and returns the tracked entity from DbSet.Add.
        /// </summary>
        public IComputeInstanceData AddComputeInstance(ComputeInstanceInput input)
        {
            var computeInstance = new ComputeInstanceData()
            {
                Name = input.Name,
                Category = input.Category,
                Description = input.Description,
                CPUCores = input.CPUCores,
                MemoryMB = input.MemoryMB,
                IsEnabled = input.IsEnabled,
                CreatedDate = DateTime.UtcNow,
                UpdatedDate = DateTime.UtcNow,
                IsUserDefined = input.IsUserDefined,
                ComputeInstanceGroup = input.ComputeInstanceGroup
            };

            var result = ComputeInstances.Add(computeInstance);
            SaveChanges();
            return result;
        }


        /// <summary>
        /// Adds each listed instance whose Name and group are not already stored. Each
        /// AddComputeInstance call saves at once, so a duplicate later in the same list is found by
        /// the query and skipped.
        /// </summary>
        public void SeedComputeInstance(List<ComputeInstanceData> computeInstanceDataList)
        {
            bool toSaveChanges = false;
            foreach (var computeInstance in computeInstanceDataList)
            {
                if (ComputeInstances.FirstOrDefault(c => c.Name == computeInstance.Name && c.ComputeInstanceGroup == computeInstance.ComputeInstanceGroup) == null)
                {
                    toSaveChanges = true;
                    ComputeInstanceInput input = new ComputeInstanceInput();
                    // The entity is mapped into a ComputeInstanceInput so it can go through
                    // AddComputeInstance, which stamps new dates.
                    SelbeLix.Operations.Common.DataMapper.Map(computeInstance, input);
                    AddComputeInstance(input);
                }
            }
            if (toSaveChanges)
                SaveChanges();
        }

        public IComputeInstanceData AddCustomComputeInstanceIfNotExists(string input)
        {
            // Expects a name of the form "prefix-<cpu>C-<memory>M". For example, "custom-4C-2048M"
            // splits into "custom", "4C" and "2048M", giving 4 cores and 2048 MB.
            string[] cpuMemoryString = input.Split(new[] { "-" }, StringSplitOptions.None);
            // Fewer than three dash-separated parts throws IndexOutOfRangeException, and
            // non-numeric text before "C" or "M" makes int.Parse throw FormatException.
            int cpu = int.Parse(cpuMemoryString[1].Split(new[] { "C" }, StringSplitOptions.None)[0]);
            int memory = int.Parse(cpuMemoryString[2].Split(new[] { "M" }, StringSplitOptions.None)[0]);
            return AddCustomComputeInstanceIfNotExists(cpu, memory);
        }
        #endregion ComputeInstance
        #endregion IVConnectOpsProviderRepository
    }
}
