/*
 * Serves host provisioning calls for an organisation's billing database: it checks the configured
 * connection, reports versions, initialises the schema and writes app settings. Each database
 * action resolves the org's settings from the API key in the current request's Items, opens a
 * BillingDbContext on that connection string and disposes it before returning. Ping and
 * GetAssemblyVersion touch neither the settings nor the database.
 */
using System;
using System.Data.SqlClient;
using System.Reflection;
using System.Web;
using System.Web.Http;
using System.Web.Http.Results;
using SelbeLix.WAP.Billing.Api.Global;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Billing.Persistence.Sql;
using SelbeLix.Billing.AppSettings.Utilities;

namespace SelbeLix.WAP.Billing.Api.Controllers.HostProvisioning
{
    public class OrgSetupController : ApiController
    {
        [HttpGet]
        public string Ping()
        {
            return "Success: " + System.Environment.MachineName;
        }

        /// <summary>
        /// Validates the org database settings
        /// </summary>
        [HttpPost]
        public bool ValidateDbSettings(ValidateDbSettingsIn validateDbSettings)
        {
            var apiSetting = GetOrgApiSettingData();
            if (apiSetting != null)
            {
                // SqlConnectionStringBuilder returns an empty string, not null, for keys the
                // stored string lacks, so the left sides below are never null.
                var connectionString = new SqlConnectionStringBuilder(apiSetting.DbConnectionString);

                // The comparison ignores case, so a stored Data Source of SQL01 matches a
                // ServerName of sql01. A null field in the request never matches, because it is
                // compared with at least an empty string.
                if (connectionString.DataSource?.ToLower() == validateDbSettings.ServerName?.ToLower()
                    && connectionString.InitialCatalog?.ToLower() == validateDbSettings.DatabaseName?.ToLower()
                    && connectionString.UserID.ToLower() == validateDbSettings.UserName?.ToLower())
                {
                    return true;
                }
                return false;
            }
            // When no settings are found for the key, the result is also false, not an error.
            return false;
        }

        [HttpGet]
        public int GetDbVersion()
        {
            using (var db = GetOrgBillingDb())
            {
                return db.GetCurrentConfiguredDBVersion();
            }
        }

        [HttpGet]
        public string GetOrgDbSettingsInfo()
        {
            return null;
        }

        [HttpGet]
        public string GetAssemblyVersion()
        {
            return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        [HttpGet]
        public string InitializeDatabase()
        {
            using (var db = GetOrgBillingDb())
            {
                var isSuccess = db.Initialize(true, true);
                // The success flag, the database name and any error text all go into the returned
                // message. The null-conditionals keep a missing connection from throwing while the
                // message is built.
                return $"Initialize Database Result: {isSuccess}. Database: {db.Database?.Connection?.Database}. Messages: {db.InitializationErrorMessage}";
            }
        }

        [HttpPost]
        public void AddOrUpdateAppSetting(AppSettingIn appSettingIn)
        {
            using (var db = GetOrgBillingDb())
            {
                AppSettingsPersistor.AddOrUpdateAppSeting(db, new AppSettingInfo
                {
                    Group = appSettingIn.Group,
                    Key = appSettingIn.Key,
                    Value = appSettingIn.Value
                }, appSettingIn.IsEncrypted);
            }
        }

        private static BillingDbContext GetOrgBillingDb()
        {
            return new BillingDbContext(GetOrgApiSettingData().DbConnectionString);
        }

        private static ApiSettingData GetOrgApiSettingData()
        {
            // The as cast yields null when the OrgApiKey item is absent or is not a string, and
            // that null is what the settings reader receives.
            return ApiCredentialSettingsReader.GetApiSettingsFromHybrStore(HttpContext.Current.Items["OrgApiKey"] as string);
        }
    }

    public class ValidateDbSettingsIn
    {
        public string ServerName { get; set; }
        public string DatabaseName { get; set; }
        public string UserName { get; set; }
    }

    public class AppSettingIn
    {
        public string Group { get; set; }
        public string Key { get; set; }
        public string Value { get; set; }
        public bool IsEncrypted { get; set; }
    }
}
