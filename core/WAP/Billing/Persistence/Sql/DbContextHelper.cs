/*
 * Finds the billing database connection details and whether the app runs as a WAP deployment.
 * Application configuration is read first and a key-value store second.
 * GetDatabaseSettingFromWebConfigOrLocalKeyValueStore tries the DefaultConnection connection
 * string. Only when that entry is absent does it load every key-value pair into an RPSettings
 * collection and build a DatabaseSetting from the DatabaseServer, DatabaseName, DatabaseUser,
 * DatabasePassword and DatabaseUseIntegratedSecurity keys. It returns null when neither source has
 * enough to connect.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql
{
    using System.Configuration;
    using System.Data.SqlClient;


    using SelbeLix.WAP.Billing.Common;
    using SelbeLix.WAP.Billing.Common.DataContracts;
    using SelbeLix.WAP.Common;

    public static class DbContextHelper
    {
        /// <summary>
        /// Cached after the first successful read; it stays null while the IsWapDeployment setting
        /// is missing, so that case is read again on every call.
        /// </summary>
        private static bool? _isWapDeployment;
        public static bool IsWapDeployment()
        {
            if (_isWapDeployment == null)
            {
                _isWapDeployment = ConfigurationManager.AppSettings["IsWapDeployment"]?.TryParseBool(true);
            }

            // A missing setting counts as a WAP deployment.
            return _isWapDeployment ?? true;
        }

        public static DatabaseSetting GetDatabaseSettingFromWebConfigOrLocalKeyValueStore()
        {
            DatabaseSetting databaseSetting;

            databaseSetting = GetDatabaseSettingFromWebConfig();
            if (databaseSetting != null) return databaseSetting;

            var rpSettings = GetDefaultKeyValueDataStoreRpSettings();
            if (!IsDatabaseSettingsPresentInDefaultKeyValueStore(rpSettings)) return null; // All keys needed here not found. Return null

            // An absent key means SQL authentication, and in that case the presence check already
            // required user and password keys.
            var useIntegratedSecurity = false;
            if (rpSettings.ContainsKey("DatabaseUseIntegratedSecurity"))
            {
                useIntegratedSecurity = rpSettings["DatabaseUseIntegratedSecurity"].TryParseBool(false);
            }

            return new DatabaseSetting(rpSettings["DatabaseServer"],
                                       rpSettings["DatabaseName"],
                                       rpSettings["DatabaseUser"],
                                       rpSettings["DatabasePassword"],
                                       useIntegratedSecurity);
        }

        public static DatabaseSetting GetDatabaseSettingFromWebConfig()
        {
            var connectionString = ConfigurationManager.ConnectionStrings["DefaultConnection"];
            // A missing DefaultConnection entry returns null so the caller falls back to the
            // key-value store; a present entry is used as is, even if it lacks fields.
            if (connectionString == null) return null;
            return GetDatabaseSettingFromConnectionString(connectionString.ConnectionString);
        }

        public static RPSettings GetDefaultKeyValueDataStoreRpSettings()
        {
            var rpSettings = new RPSettings();
            var keyValueList = KeyValueDataStore.Data.Get();
            foreach (var keyValueSetting in keyValueList)
            {
                rpSettings.Add(new RPSetting(keyValueSetting.Key, keyValueSetting.Value));
            }

            return rpSettings;
        }

        public static DatabaseSetting GetDatabaseSettingFromConnectionString(string connectionString)
        {
            // SqlConnectionStringBuilder throws on a malformed string; absent keys come back as
            // empty strings, or false for IntegratedSecurity.
            var connstr = new SqlConnectionStringBuilder(connectionString);
            return new DatabaseSetting(connstr.DataSource,
                                       connstr.InitialCatalog,
                                       connstr.UserID,
                                       connstr.Password,
                                       connstr.IntegratedSecurity);
        }

        private static bool IsDatabaseSettingsPresentInDefaultKeyValueStore(RPSettings rpSettings)
        {
            var useIntegratedSecurity = false;
            if (rpSettings.ContainsKey("DatabaseUseIntegratedSecurity"))
            {
                useIntegratedSecurity = rpSettings["DatabaseUseIntegratedSecurity"].TryParseBool(false);
            }

            // User and password are required only when integrated security is off. For example,
            // DatabaseServer, DatabaseName and DatabaseUseIntegratedSecurity set to true, with no
            // user key, pass the check.
            bool noDatabaseSettingsFound = rpSettings == null
                                           || rpSettings.Count == 0
                                           || !rpSettings.ContainsKey("DatabaseServer")
                                           || !rpSettings.ContainsKey("DatabaseName")
                                           || (!useIntegratedSecurity && (!rpSettings.ContainsKey("DatabaseUser")
                                                                          || !rpSettings.ContainsKey("DatabasePassword")));

            return !noDatabaseSettingsFound;
        }
    }
}
