/*
 * Static helpers for the billing database configuration. A DatabaseSetting is resolved from the
 * current HTTP request's items, then, on WAP deployments, from web config or the local key-value
 * store. Settings are validated by opening a SQL connection and running a trivial query. A passing
 * set of RP settings is written to the key-value store with a write-once passphrase and an
 * IsDBConfigurationSuccess flag that the status checks read back. The class also compares the
 * stored database version with a fixed expected number and loads typed settings objects from the
 * repository, decrypting encrypted values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.Data.SqlClient;
using SelbeLix.Billing.WAP.Services;
using Microsoft.WindowsAzure.Server.Common;
using SelbeLix.Payment.Contracts;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Billing.Persistence.Sql;
using SelbeLix.WAP.Common;
using System.Linq;
using SelbeLix.Billing.AppSettings;
using SelbeLix.Billing.AppSettings.Utilities;
using SelbeLix.WAP.Billing.Common.Settings;

namespace SelbeLix.Billing.WAP.Services
{
    internal class RPSettingsService
    {
        public static readonly string LogSourceName = "RPSettingsService";

        /// <summary>
        /// Snapshot of repository state that GetDBSettings turns into UI messages.
        /// </summary>
        internal class DbVersionStatus
        {
            public bool IsLatestDbVersion { get; set; }

            public int ActualVersion { get; set; }

            public int ExpectedVersion { get; set; }

            public bool IsContextFullyInitialized { get; set; }

            public bool DoesDBRequireUpgrade { get; set; }
            public string ContextInitilizationError { get; set; }
        }
        public static bool IsWapDeployment()
        {
            return DbContextHelper.IsWapDeployment();
        }

        public static SubscriptionsService CreateSubscriptionsService(ISelbeLixBillingRepositoryFactory factory)
        {
            return new SubscriptionsService(factory);
        }

        public static DatabaseSetting GetDatabaseSettingForCurrentThread()
        {
            DatabaseSetting dbSetting = null;

            // HttpContext.Current is null outside a web request, and then only the deployment
            // fallback is tried; a per-request DatabaseSetting always takes precedence.
            IDictionary items = System.Web.HttpContext.Current?.Items;
            if (items != null && items.Contains("DatabaseSetting"))
            {
                dbSetting = items["DatabaseSetting"] as DatabaseSetting;
            }

            if (dbSetting == null && IsWapDeployment())
            {
                dbSetting = GetDatabaseSettingFromWebConfigOrLocalKeyValueStore();
            }
            return dbSetting;
        }

        public static DatabaseSetting GetDatabaseSettingFromConnectionString(string connectionString)
        {
            return DbContextHelper.GetDatabaseSettingFromConnectionString(connectionString);
        }

        public static string GetDbSettingsKey(DatabaseSetting dbSetting)
        {
            // Example: server "SQL01" and database "Billing" give "sql01billing". With a null
            // setting both halves are null and the result is an empty string.
            return dbSetting?.ServerName.ToLowerInvariant() + dbSetting?.DatabaseName.ToLowerInvariant();
        }

        public static DatabaseSetting GetDatabaseSettingFromWebConfigOrLocalKeyValueStore()
        {
            return DbContextHelper.GetDatabaseSettingFromWebConfigOrLocalKeyValueStore();
        }

        /// <summary>
        /// Validation opens a real connection and runs before anything is written, so nothing is
        /// stored when it fails, and a rejected passphrase change also aborts before any other key
        /// is written. Every other key is then added or updated. The incoming
        /// IsDBConfigurationSuccess value is ignored and the flag is always stored as True, and
        /// SaveData persists everything at the end.
        /// </summary>
        public static void UpdateRPSettingsToDefaultKeyValueStore(RPSettings newSettings)
        {
            var existing = KeyValueDataStore.Data.Get();
            string errorMessage;

            if (!ValidateRPSettings(newSettings, out errorMessage))
            {
                throw new SelbeLixOpError("Settings provided is invalid. " + errorMessage);
            }
            UpdatePassphrase(newSettings, existing);

            foreach (var setting in newSettings)
            {
                if (setting.Key == "IsDBConfigurationSuccess")
                {
                    //Dont save the value to the DB blindly.
                    continue;
                }
                var key = setting.Key;
                var e = KeyValueDataStore.Data.FindWithId(existing, key);
                CreateOrUpdateRPSettingsKey(e, key, setting.Value);
            }

            var e1 = KeyValueDataStore.Data.FindWithId(existing, "IsDBConfigurationSuccess");
            CreateOrUpdateRPSettingsKey(e1, "IsDBConfigurationSuccess", true.ToString());

            KeyValueDataStore.Data.SaveData();
        }

        /// <summary>
        /// Only the passphrase and the four connection keys are examined, and other keys are
        /// ignored. An empty passphrase skips the complexity check. A missing DatabaseServer or
        /// DatabaseName fails the mandatory-field check; otherwise the message is the SQL error
        /// text from the connection attempt.
        /// </summary>
        static bool ValidateRPSettings(RPSettings newSettings, out string message)
        {
            var dbSettings = new DatabaseSetting();
            foreach (var setting in newSettings)
            {
                switch (setting.Key)
                {
                    case "Passphrase":
                        if (!string.IsNullOrEmpty(setting.Value) && !SecurityHelper.VerifyPassphraseComplexity(setting.Value))
                        {
                            message = "Passphrase needs to be at least 8 character long, and contain at least one non-alphanumeric (+,%,!,etc).";
                            return false;
                        }
                        break;

                    case "DatabaseServer":
                        dbSettings.ServerName = setting.Value;
                        break;
                    case "DatabaseUser":
                        dbSettings.UserName = setting.Value;
                        break;

                    case "DatabasePassword":
                        dbSettings.Password = setting.Value;
                        break;
                    case "DatabaseName":
                        dbSettings.DatabaseName = setting.Value;
                        break;

                }
            }

            // Called with the default flag, so a successful connection here may record
            // IsDBConfigurationSuccess in the store.
            if (!IsValidDbSetting(dbSettings, out message))
            {
                // We need the exact server error message rather than generic message
                return false;
            }

            return true;
        }

        public static bool IsValidDbSetting(DatabaseSetting dbSetting)
        {
            string errorMessage;
            // Passes false so that checking an arbitrary database never touches the store's
            // success flag.
            return IsValidDbSetting(dbSetting, out errorMessage, false);
        }

        public static bool IsValidDbSetting(DatabaseSetting dbSetting, out string message, bool isDefaultDatabaseConnection = true)
        {
            if ((dbSetting == null) || (dbSetting.DatabaseName == null) || (dbSetting.ServerName == null))
            {
                message = "One or more mandatory field is null";
                return false;
            }

            string exceptionMessage;
            var canConnect = ConnectAndCheckDBSetting(dbSetting, out exceptionMessage);
            message = exceptionMessage;

            if (isDefaultDatabaseConnection)
            {
                // update only if we are using Defalt database (ie. key="IsDBConfigurationSuccess")

                var existing = KeyValueDataStore.Data.Get();
                // The flag is added only when the store already has entries and the connection
                // worked; an existing entry, even one holding False, is not changed here.
                if (existing.Count > 0 & canConnect)
                {
                    var existingIsDBConfigurationSuccessKey = KeyValueDataStore.Data.FindWithId(existing, key: "IsDBConfigurationSuccess");

                    if (existingIsDBConfigurationSuccessKey == null) //Not present, so add it.
                    {
                        CreateOrUpdateRPSettingsKey(null, "IsDBConfigurationSuccess", true.ToString());
                    }
                }
            }

            return canConnect;
        }

        /// <summary>
        /// The passphrase is write-once. An absent key changes nothing, an empty value is simply
        /// dropped, and a new value is added to the store. A value sent when one is already stored
        /// throws. The key is removed from newSettings afterwards so the caller's loop does not
        /// write it again.
        /// </summary>
        static void UpdatePassphrase(RPSettings newSettings, List<KeyValueSetting> existingSettings)
        {
            const string PassphraseKey = "Passphrase";
            if (!newSettings.ContainsKey(PassphraseKey))
            {
                // nothing to change here
                return;
            }

            // if we have to set the passphrase
            if (!string.IsNullOrEmpty(newSettings[PassphraseKey]))
            {
                if (KeyValueDataStore.Data.FindWithId(existingSettings, PassphraseKey) == null)
                {
                    string value = newSettings[PassphraseKey];
                    KeyValueDataStore.Data.Add(new KeyValueSetting(PassphraseKey, value));
                }
                else
                {
                    // do not override passphrase if already there
                    throw new SelbeLixOpError("Passphrase is already set. It cannot be updated. Please contact Fabrikam Support.");
                }
            }
            // remove adding, as we have it in db already
            newSettings.Remove(PassphraseKey);
        }

        /// <summary>
        /// Web config settings count as found on their own; otherwise the store must hold all four
        /// keys: server, name, user and password.
        /// </summary>
        public static bool IsDBConfigurationFoundInStore()
        {
            var dbSetting = DbContextHelper.GetDatabaseSettingFromWebConfig();
            if (dbSetting != null)
            {
                return true;
            }

            var existing = KeyValueDataStore.Data.Get();
            if (existing.Count == 0)
            {
                return false;
            }

            var keys = existing.Select(x => x.Key).ToList();
            return keys.Contains("DatabaseServer") && keys.Contains("DatabaseName") && keys.Contains("DatabaseUser") && keys.Contains("DatabasePassword");
        }

        /// <summary>
        /// The store path trusts the IsDBConfigurationSuccess flag rather than connecting, and a
        /// value Convert.ToBoolean cannot parse throws FormatException.
        /// </summary>
        public static bool IsDBConnectionSettingsValid()
        {
            var dbSetting = DbContextHelper.GetDatabaseSettingFromWebConfig();
            if (dbSetting != null)
            {
                return true;
            }

            var existing = KeyValueDataStore.Data.Get();
            if (existing.Count == 0)
            {
                return false;
            }

            var existingIsDBConfigurationSuccessKey = KeyValueDataStore.Data.FindWithId(existing, key: "IsDBConfigurationSuccess");
            return (existingIsDBConfigurationSuccessKey != null) && Convert.ToBoolean(existingIsDBConfigurationSuccessKey.Value);
        }

        /// <summary>
        /// Any exception from building, opening or querying the connection is turned into false,
        /// with the outer and inner exception messages joined by a space.
        /// </summary>
        public static bool ConnectAndCheckDBSetting(DatabaseSetting dbSetting, out string exceptionMessage)
        {
            exceptionMessage = null;

            try
            {
                using (var connection = new SqlConnection(CreateConnectionString(dbSetting)))
                {
                    connection.Open();
                    var command = new SqlCommand("select GetDate()", connection);
                    var res = command.ExecuteScalar();
                    return true;
                }
            }
            catch (Exception ex)
            {
                var message = ex.Message;
                if (ex.InnerException != null)
                {
                    message += " " + ex.InnerException.Message;
                }
                exceptionMessage = message;
                return false;
            }

        }
        /// <summary>
        /// Uses Add for a missing entry and Update for an existing one; both build a fresh
        /// KeyValueSetting from key and value.
        /// </summary>
        private static void CreateOrUpdateRPSettingsKey(KeyValueSetting existing, string key, string value)
        {
            if (existing == null)
            {
                KeyValueDataStore.Data.Add(new KeyValueSetting(key, value));
            }
            else
            {
                KeyValueDataStore.Data.Update(new KeyValueSetting(key, value));
            }
        }

        /// <summary>
        /// A null setting yields null. User ID and password are set only without integrated
        /// security, so with UseIntegratedSecurity true the stored user and password are ignored.
        /// </summary>
        public static string CreateConnectionString(DatabaseSetting dbSetting)
        {
            if (dbSetting == null)
            {
                return null;
            }

            var connectionString = new SqlConnectionStringBuilder
            {
                ConnectTimeout = 30,
                DataSource = dbSetting.ServerName,
                InitialCatalog = dbSetting.DatabaseName,
                IntegratedSecurity = dbSetting.UseIntegratedSecurity,
                MultipleActiveResultSets = true
            };

            if (!dbSetting.UseIntegratedSecurity)
            {
                connectionString.UserID = dbSetting.UserName;
                connectionString.Password = dbSetting.Password;
            }

            return connectionString.ConnectionString;
        }

        public static RPSettings GetDefaultKeyValueDataStoreRpSettings()
        {
            return DbContextHelper.GetDefaultKeyValueDataStoreRpSettings();
        }

        /// <summary>
        /// A missing DatabaseVersion setting counts as version 0. A non-numeric value makes
        /// Convert.ToInt32 throw.
        /// </summary>
        public static DbVersionStatus GetDbVersionStatus(ISelbeLixBillingRepository repo)
        {
            int actualVersion = 0;
            var appSetting = repo.GetAppSetting("MiscSettings", "DatabaseVersion");
            if (appSetting != null)
            {
                actualVersion = Convert.ToInt32(appSetting.Value);
            }
            int expectedVersion = 20160425;
            // Only exact equality counts as latest; any other stored number, higher or lower, is
            // reported as a mismatch.
            var isLatestDbVersion = (actualVersion == expectedVersion);
            return new DbVersionStatus
            {
                IsLatestDbVersion = isLatestDbVersion,
                ActualVersion = actualVersion,
                ExpectedVersion = expectedVersion,
                IsContextFullyInitialized = repo.IsFullyInitialized,
                DoesDBRequireUpgrade = repo.DoesDBRequireUpgrade,
                ContextInitilizationError = repo.InitializationErrorMessage
            };
        }
        /// <summary>
        /// Saves a settings object through AppSettingsPersistor on a repository that is disposed
        /// afterwards. On WAP builds the WAP admin helper is re-initialized from settings read back
        /// from the same repository, so it sees the newly saved values.
        /// </summary>
        internal static T InternalSaveUsageAndBillingSettings<T>(ISelbeLixBillingRepositoryFactory factory, T settings)
        {
            using (var repo = factory.Create())
            {
                var savedSettings = AppSettingsPersistor.SaveAppSettings(settings, repo);

                if (BillingBuildConfigurationHelper.IsWap())
                {
                    WAPAdminHelper.InitWAPHelper(new CoreSettings(new SelbeLix.Billing.WAP.Settings.SettingsReader(repo.GetAppSettings())));
                }
                return savedSettings;
            }
        }

        /// <summary>
        /// Convenience wrapper that discards whether all properties were found.
        /// </summary>
        public static T GetAppSettings<T>(ISelbeLixBillingRepository repo, bool ignoreSensitiveData = false) where T : class, new()
        {
            bool allPropsFound;
            return (T) GetAppSettings(typeof(T), repo, ignoreSensitiveData, out allPropsFound);
        }

        /// <summary>
        /// Creates the type through its parameterless constructor and fills its read-write
        /// properties from repository app settings, using the group named after the type's simple
        /// name. Properties with no stored setting, and sensitive ones when ignoreSensitiveData is
        /// set, are skipped and keep their constructed values. allPropsFound is whatever
        /// ObjectParser.SetPropertiesFromDict returns.
        /// </summary>
        public static object GetAppSettings(Type type, ISelbeLixBillingRepository repo, bool ignoreSensitiveData, out bool allPropsFound)
        {
            var props = AppSettingsHelper.GetReadWriteProperties(type);
            var grouped = AppSettingsHelper.ConstructGroupedAppSettings(repo.GetAppSettings().ToList());

            var parsedSettingsDict = new Dictionary<string, string>();
            var settingsObject = Activator.CreateInstance(type);
            var settingsGroupName = type.Name;
            var passphrase = AppSettingsHelper.GetPassphrase();

            foreach (var prop in props)
            {
                var attr = AppSettingsHelper.GetAppSettingKey(prop, settingsGroupName);

                if (ignoreSensitiveData && attr.IsSensitiveData)
                {
                    continue;
                }
                var existing = AppSettingsHelper.GetAppSetting(grouped, attr.Category, attr.Key);
                if (existing == null)
                {
                    continue; // ignore not found settings (both for update and return-object creation)
                }
                var value = GetRealValue(existing, passphrase);
                parsedSettingsDict.Add(prop.Name, value);
            }
            allPropsFound = ObjectParser.SetPropertiesFromDict(settingsObject, parsedSettingsDict);
            return settingsObject;
        }

        /// <summary>
        /// Checks the version first, then decrypts only a non-empty value flagged as encrypted
        /// while a passphrase exists; the passphrase only gates decryption and is not passed on.
        /// Otherwise the stored value is returned as is, so an encrypted value stays encrypted when
        /// no passphrase is available.
        /// </summary>
        static string GetRealValue(IAppSettingData es, string passphrase)
        {
            CheckAppSettingVersion(es);
            var value = es.Value;

            if (!string.IsNullOrEmpty(value) && es.IsEncrypted && passphrase != null)
            {
                value = AppSettingsPersistor.GetDecryptedValue(es);
            }
            return value;
        }

        /// <summary>
        /// Only a null version or "1.0" is accepted. Any other version throws and aborts the whole
        /// GetAppSettings load.
        /// </summary>
        static void CheckAppSettingVersion(IAppSettingData existingSetting)
        {
            var existingSettingVersion = existingSetting.Version;
            if ((existingSettingVersion == null) || (existingSettingVersion == "1.0"))
            {
                return;
            }
            throw new ApplicationException($"Unknown AppSetting Version in DB. Setting: {existingSetting.Group}.{existingSetting.Key} Version: {existingSetting.Version}\nPlease contact Fabrikam Support");
        }
    }
}
