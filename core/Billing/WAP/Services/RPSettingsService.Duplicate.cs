/*
 * Finds, checks and stores the database connection settings for the billing service, and reports
 * the database schema version. GetDatabaseSettingForCurrentThread looks first in the current web
 * request's items and, on WAP deployments, falls back to web config or the local key-value store.
 * UpdateRPSettingsToDefaultKeyValueStore first validates the proposed settings, which includes
 * opening a real SQL connection built by CreateConnectionString. It then handles the passphrase
 * apart from the other keys, adds or updates every remaining key in KeyValueDataStore.Data, forces
 * IsDBConfigurationSuccess to True, and calls SaveData once at the end. GetDbVersionStatus
 * compares the version stored in the repository with a fixed expected number.
 */
using System;
using System.Collections.Generic;
using SelbeLix.WAP.Common;
using System.Data.SqlClient;
using System.Runtime.Serialization.Json;
using System.Linq;
using SelbeLix.WAP.Billing.Persistence.Sql;
using SelbeLix.WAP.Billing.Common;
using System.Data;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Billing.Common.Contracts;

namespace SelbeLix.Billing.WAP.Services
{
    internal class RPSettingsService
    {
        public static readonly string LogSourceName = "RPSettingsService";

        public static bool IsWapDeployment()
        {
            return DbContextHelper.IsWapDeployment();
        }

        public static SubscriptionsService CreateSubscriptionsService(ISelbeLixBillingRepositoryFactory factory)
        {
            return new SubscriptionsService(factory);
        }
        
        /// <summary>
        /// Outside a web request HttpContext.Current is null, so the ?. leaves dictionary null and
        /// only the fallback can supply a value. On non-WAP deployments with nothing stored for the
        /// request, the result is null.
        /// </summary>
        public static DatabaseSetting GetDatabaseSettingForCurrentThread()
        {
            DatabaseSetting dbSetting = null;
            var dictionary = System.Web.HttpContext.Current?.Items;
            if (dictionary != null && dictionary.Contains("DatabaseSetting")) {
                // The as cast yields null when the item holds some other type, which then sends
                // control to the fallback below.
                dbSetting = dictionary["DatabaseSetting"] as DatabaseSetting;
            }
            

            if (dbSetting == null && IsWapDeployment())
            {
                dbSetting = GetDatabaseSettingFromWebConfigOrLocalKeyValueStore();
            }

            return dbSetting;
        }
        
        public static DatabaseSetting GetDatabaseSettingFromConnectionString(string connectionString)
        {
            return SelbeLix.WAP.Billing.Persistence.Sql.DbContextHelper.GetDatabaseSettingFromConnectionString(connectionString);
        }

        /// <summary>
        /// The key joins the lowercased server name and database name, so "SQL01" and "Billing"
        /// give "sql01billing".
        /// </summary>
        public static string GetDbSettingsKey(DatabaseSetting dbSetting)
        {
            return dbSetting ?.ServerName.ToLowerInvariant() + dbSetting ?.DatabaseName.ToLowerInvariant();
        }

        public static DatabaseSetting GetDatabaseSettingFromWebConfigOrLocalKeyValueStore()
        {
            return DbContextHelper.GetDatabaseSettingFromWebConfigOrLocalKeyValueStore();
        }

        /// <summary>
        /// Validation runs before any write, so an unreachable database or a weak passphrase throws
        /// SelbeLixOpError and leaves the store untouched.
        /// </summary>
        public static void UpdateRPSettingsToDefaultKeyValueStore(RPSettings newSettings)
        {
            List<KeyValueSetting> existingSettings = KeyValueDataStore.Data.Get();
            string message;
            bool valid = ValidateRPSettings(newSettings, out message);
            if (!valid) {
                throw new SelbeLixOpError("Settings provided is invalid. " + message);
            }

            // This must run before the loop, because it removes Passphrase from newSettings; the
            // loop therefore never writes the passphrase through the ordinary add-or-update path.
            UpdatePassphrase(newSettings, existingSettings);

            foreach (KeyValuePair<string, string> setting in newSettings)
            {
                // Any value the caller supplies for the flag is ignored, because the flag is
                // always written as True below.
                if (setting.Key == "IsDBConfigurationSuccess")
                {
                    continue;
                }
                KeyValueSetting existing = KeyValueDataStore.Data.FindWithId(existingSettings, setting.Key);
                CreateOrUpdateRPSettingsKey(existing, setting.Key, setting.Value);
            }

            //Ensure to add or update IsDBConfigurationSuccess setting
            KeyValueSetting dbConfigSuccessSetting = KeyValueDataStore.Data.FindWithId(existingSettings, "IsDBConfigurationSuccess");
            // true.ToString() is "True", which Convert.ToBoolean in IsDBConnectionSettingsValid
            // reads back as true.
            CreateOrUpdateRPSettingsKey(dbConfigSuccessSetting, "IsDBConfigurationSuccess", true.ToString());

            KeyValueDataStore.Data.SaveData();
            return;
        }

        /// <summary>
        /// Copies the four database keys into a DatabaseSetting and ignores keys it does not know.
        /// The first weak passphrase returns at once, before any connection attempt. The default
        /// isDefaultDatabaseConnection of true means a successful check may also add the success
        /// flag to the store.
        /// </summary>
        private static bool ValidateRPSettings(RPSettings newSettings, out string message)
        {
            DatabaseSetting dbSetting = new DatabaseSetting();
            foreach (KeyValuePair<string, string> setting in newSettings)
            {
                switch (setting.Key)
                {
                    case "DatabaseServer":
                        dbSetting.ServerName = setting.Value;
                        break;
                    case "DatabaseName":
                        dbSetting.DatabaseName = setting.Value;
                        break;
                    case "DatabaseUser":
                        dbSetting.UserName = setting.Value;
                        break;
                    case "DatabasePassword":
                        dbSetting.Password = setting.Value;
                        break;
                    case "Passphrase":
                        if (String.IsNullOrEmpty(setting.Value))
                        {
                            // Inside the switch, continue goes on to the next setting, so an empty
                            // passphrase, which means unchanged, is never checked for complexity.
                            continue;
                        }

                        bool valid = Microsoft.WindowsAzure.Server.Common.SecurityHelper.VerifyPassphraseComplexity(setting.Value);
                        if (!valid)
                        {
                            message = "Passphrase needs to be at least 8 character long, and contain at least one non-alphanumeric (+,%,!,etc).";
                            return false;
                        }
                        break;
                }
            }
            if (!IsValidDbSetting(dbSetting, out message))
            {
                return false;
            }
            return true;
        }

        public static bool IsValidDbSetting(DatabaseSetting dbSetting){
            string message;
            // Passing false keeps this overload from touching the key-value store, and the failure
            // message is discarded.
            return IsValidDbSetting(dbSetting, out message, false);
        }

        public static bool IsValidDbSetting(DatabaseSetting dbSetting, out string message, bool isDefaultDatabaseConnection = true)
        {
            // Only null names are rejected here; empty strings still go on to a connection
            // attempt, which then fails with a SQL error message.
            if (dbSetting?.DatabaseName == null || dbSetting?.ServerName == null)
            {
                message = "One or more mandatory field is null";
                return false;
            }
            string exceptionMessage;
            bool success = RPSettingsService.ConnectAndCheckDBSetting(dbSetting, out exceptionMessage);
            // On success the message is null, because ConnectAndCheckDBSetting sets it to null
            // before trying.
            message = exceptionMessage;

            if (isDefaultDatabaseConnection) {
                var existing = KeyValueDataStore.Data.Get();
                    
                // The flag is added in memory only when the store already has entries and the
                // connection worked; this method does not call SaveData.
                if (existing.Count > 0 & success == true) {
                    KeyValueSetting dbConfigSuccessSetting = KeyValueDataStore.Data.FindWithId(existing, "IsDBConfigurationSuccess");
                    if (dbConfigSuccessSetting == null) {
                        CreateOrUpdateRPSettingsKey(null, "IsDBConfigurationSuccess", true.ToString());
                    }
                } 
            }
            
            return success;
        }
        
        
        /// <summary>
        /// The passphrase can be set once. If the key is absent, nothing happens. A null or empty
        /// value leaves the stored one as it is. A new value is added only when none is stored;
        /// otherwise an error is thrown.
        /// </summary>
        private static void UpdatePassphrase(RPSettings newSettings, List<KeyValueSetting> existingSettings)
        {
            string key = "Passphrase";
            if (!newSettings.ContainsKey(key)) return;
            if (!String.IsNullOrEmpty(newSettings[key])) //Passing empty string or null means unchanged
            {
                KeyValueSetting existing = KeyValueDataStore.Data.FindWithId(existingSettings, key);
                
                if (existing == null) {
                    string value = newSettings[key];
                    KeyValueDataStore.Data.Add(new KeyValueSetting(key, value));
                }
                else {
                    string message = "Passphrase is already set. It cannot be updated. Please contact SelbeLix Support.";
                    throw new SelbeLixOpError(message);
                }
            }
            // This removes the key from the caller's RPSettings object, including when the value
            // is empty.
            newSettings.Remove(key);
        }
        
        /// <summary>
        /// Configuration counts as found when web config supplies a setting, or when all four
        /// database keys are present in the store. Their values are not checked and no connection
        /// is tried.
        /// </summary>
        public static bool IsDBConfigurationFoundInStore()
        {
            DatabaseSetting dbSettingInWebConfig = SelbeLix.WAP.Billing.Persistence.Sql.DbContextHelper.GetDatabaseSettingFromWebConfig();
            if (dbSettingInWebConfig != null) return true;

            List<KeyValueSetting> existing = KeyValueDataStore.Data.Get();
            if (existing.Count == 0) return false;
            
            List<string> existingKeys = existing.Select(x => x.Key).ToList();
            return existingKeys.Contains("DatabaseServer") && existingKeys.Contains("DatabaseName") && existingKeys.Contains("DatabaseUser") && existingKeys.Contains("DatabasePassword");
        }

        /// <summary>
        /// Unlike IsDBConfigurationFoundInStore, this needs the stored success flag. A missing flag
        /// gives false, and a value that is not a boolean string makes Convert.ToBoolean throw.
        /// </summary>
        public static bool IsDBConnectionSettingsValid()
        {
            DatabaseSetting dbSettingInWebConfig = SelbeLix.WAP.Billing.Persistence.Sql.DbContextHelper.GetDatabaseSettingFromWebConfig();
            if (dbSettingInWebConfig != null) return true;

            List<KeyValueSetting> existing = KeyValueDataStore.Data.Get();
            if (existing.Count == 0) return false;

            KeyValueSetting dbConfigSuccessSetting = KeyValueDataStore.Data.FindWithId(existing, "IsDBConfigurationSuccess");

            if (dbConfigSuccessSetting != null) return Convert.ToBoolean(dbConfigSuccessSetting.Value); 
            else return false;

        }

        public static bool ConnectAndCheckDBSetting(DatabaseSetting dbSetting, out string exceptionMessage)
        {
            exceptionMessage = null;
            try
            {
                string connectionString = CreateConnectionString(dbSetting);
                using (SqlConnection cn = new SqlConnection(connectionString))
                {
                    cn.Open();
                    // "select GetDate()" serves only as a cheap round trip to prove the login and
                    // database work; its result is not used.
                    SqlCommand cmd = new SqlCommand("select GetDate()", cn);
                    object result = cmd.ExecuteScalar();
                    return true;
                }
            }
            catch (System.Exception ex)
            {
                // The outer and inner messages are joined with a space, so a wrapped SQL error
                // still shows its cause.
                string message = ex.Message;
                if (ex.InnerException != null)
                {
                    message += " " + ex.InnerException.Message;
                }
                exceptionMessage = message;

                return false;
            }
        }
        
        /// <summary>
        /// existing decides between Add and Update; a new KeyValueSetting object is built in both
        /// cases.
        /// </summary>
        private static void CreateOrUpdateRPSettingsKey(KeyValueSetting existing, string key, string value)
        {
            if (existing == null)
                KeyValueDataStore.Data.Add(new KeyValueSetting(key, value));
            else
                KeyValueDataStore.Data.Update(new KeyValueSetting(key, value));
        }


        public static string CreateConnectionString(DatabaseSetting dbSetting)
        {
            // A null setting gives a null string, and ConnectAndCheckDBSetting then fails inside
            // its try and returns false.
            if (dbSetting == null) return null;

            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder
            {
                ConnectTimeout = 30,
                DataSource= dbSetting.ServerName,
                InitialCatalog= dbSetting.DatabaseName,
                IntegratedSecurity = dbSetting.UseIntegratedSecurity,
                MultipleActiveResultSets = true
            };
            // With integrated security the user name and password are left out of the string even
            // when they are set.
            if (!dbSetting.UseIntegratedSecurity)
            {
                builder.UserID= dbSetting.UserName;
                builder.Password= dbSetting.Password;
            }

            return builder.ConnectionString;
        }

        public static RPSettings GetDefaultKeyValueDataStoreRpSettings() {
            return DbContextHelper.GetDefaultKeyValueDataStoreRpSettings();
        }
        
        public static DbVersionStatus GetDbVersionStatus(ISelbeLixBillingRepository repo) {
            // A missing MiscSettings/DatabaseVersion row leaves 0, which never equals the expected
            // version. A stored value that is not numeric makes Convert.ToInt32 throw.
            int dbVersion = 0;
            IAppSettingData existingDbVersion = repo.GetAppSetting("MiscSettings", "DatabaseVersion");
            if (existingDbVersion != null) {
                dbVersion = Convert.ToInt32(existingDbVersion.Value);
            }
            
            int expectedDbVersion = 20160425; //This expected version must be changed only when database structure changes
            // Only exact equality counts as latest, so a stored version above the expected one is
            // also reported as not latest.
            bool isDbLatest = (dbVersion == expectedDbVersion);
               
            return new DbVersionStatus {
                IsLatestDbVersion = isDbLatest,
                ActualVersion = dbVersion,
                ExpectedVersion = expectedDbVersion,
                IsContextFullyInitialized = repo.IsFullyInitialized,
                DoesDBRequireUpgrade = repo.DoesDBRequireUpgrade,
                ContextInitilizationError = repo.InitializationErrorMessage
            };
            
        }

        /// <summary>
        /// Combines the version comparison with the repository's initialization state and upgrade
        /// flag, so a caller gets both in one result.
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
        
    }
}
