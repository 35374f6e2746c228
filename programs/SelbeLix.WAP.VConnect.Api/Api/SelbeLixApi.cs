/*
 * Handles application startup, shutdown and per-request Basic authentication for the VConnect API.
 * Application_Start registers Web API and MVC configuration and may hook a certificate callback.
 * It then initialises repositories for the default DB setting, or, in multi-DB mode, for every
 * connection string and org setting. Application_End undoes that once startup has run.
 * Application_AuthenticateRequest works out the expected credentials from app settings, the config
 * store or org API settings. It then stores the org, config, repository key, user and roles in
 * HttpContext.Items, which the static GetCurrent helpers read back. The static flags are shared by
 * all instances and are set only during startup.
 */
namespace SelbeLix.Api
{
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.Linq;
    using System.Net;
    using System.Net.Http.Formatting;
    using System.Security.Cryptography.X509Certificates;
    using System.Text;
    using System.Web;
    using System.Web.Http;
    using System.Web.Http.Dependencies;
    using SelbeLix.WAP.Common;
    using SelbeLix.WAP.VConnect.Api;
    using SelbeLix.WAP.VConnect.Api.Service;
    using SelbeLix.WAP.VConnect.Api.Utility;
    using SelbeLix.WAP.VConnect.Common;
    using SelbeLix.WAP.VConnect.DataContracts.IRepository;
    using SelbeLix.WAP.VConnect.DataContracts.Roles;
    using SelbeLix.WAP.VConnect.Public.Contracts.Extensions;
    using Microsoft.WindowsAzure.Server.Common;

    public class SelbeLixApi : HttpApplication
    {
        /// <summary>
        /// While this stays at MaxValue, the expiry check in Application_Start can never throw.
        /// </summary>
        private static DateTime expiryDate = DateTime.MaxValue;

        /// <summary>
        /// The default is overwritten at startup, and bool.TryParse sets its out value to false
        /// when parsing fails. So a setting such as "yes" turns validation off, not on.
        /// </summary>
        private static bool enableServerCertValidation = true;

        private static bool skipDbConfigurer = false;
        private static bool multiDbConfigurer = false;

        /// <summary>
        /// This is set in the finally block, so it becomes true even when startup throws.
        /// Application_End then still attempts teardown.
        /// </summary>
        private static bool applicationStartCompleted = false;
        
        protected void Application_Start()
        {
            try
            {
                if (DateTime.UtcNow > expiryDate)
                {
                    throw new Exception("This build is expired");
                }

                WebApiConfig.Register(GlobalConfiguration.Configuration);
                FilterConfig.RegisterGlobalFilters(System.Web.Mvc.GlobalFilters.Filters);

                // A missing setting falls back to "true". A present but unparsable value yields
                // false.
                bool.TryParse(Utils.TryGetAppSetting("EnableServerCertValidation", "true"), out enableServerCertValidation);
                SkipCertVerifications();

                // An unparsable value yields false here, so DB configuration runs.
                bool.TryParse(Utils.TryGetAppSetting("SkipDbConfigurer", "false"), out skipDbConfigurer);
                if (!skipDbConfigurer)
                {
                    bool.TryParse(Utils.TryGetAppSetting("MultiDbConfigurer", "false"), out multiDbConfigurer);
                    if (multiDbConfigurer)
                    {
                        this.ConfigureDbFromDbConfiguration();
                    }
                    else
                    {
                        var configSetting = ConfigSettingDataStore.GetDefaultConfigSetting();
                        // Both a DbSetting and IsDbSettingsValid are required. Otherwise no
                        // repositories are initialised and nothing is logged.
                        if (configSetting?.DbSetting != null && configSetting.IsDbSettingsValid)
                        {
                            WebAppLifecycleEventHandler.OnApplicationStart(new VConnectRepositoryFactory(configSetting.DbSetting));
                        }
                    }
                }
                else
                {
                    EventLogLogger.LogInfo($"Skipping DB configuration,  SkipDbConfigurer = {skipDbConfigurer}");
                }
                
            }
            catch (Exception ex)
            {
                EventLogLogger.LogError("Unable to start due to error: " + ex.ToString());
                // The error is logged and then rethrown, so the application does not finish
                // starting.
                throw;
            }
            finally
            {
                applicationStartCompleted = true;
            }
        }

        protected void Application_End()
        {
            // This runs whether or not startup completed. It only logs the shutdown reason.
            this.VerifyConnectionsAreRestored();
            if (applicationStartCompleted)
            {
                try
                {
                    // This uses the mode read during startup. It stays false when startup skipped
                    // DB configuration or failed before reading it.
                    if (multiDbConfigurer)
                    {
                        this.DropConfigureDbFromDbConfiguration();
                    }
                    else
                    {
                        var configSetting = ConfigSettingDataStore.GetDefaultConfigSetting();
                        if (configSetting?.DbSetting != null)
                        {
                            WebAppLifecycleEventHandler.OnApplicationEnd(new VConnectRepositoryFactory(configSetting.DbSetting));
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Teardown errors are logged but not rethrown, so shutdown continues.
                    EventLogLogger.LogError("Unable to shut down gracefully due to error: " + ex.ToString());
                }
            }
        }

        private void VerifyConnectionsAreRestored()
        {
            try
            {
                // This reads the private static runtime field by reflection. A missing field
                // throws inside the try block and is swallowed.
                HttpRuntime runtime = (HttpRuntime)typeof(HttpRuntime).InvokeMember("_theRuntime", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.GetField, null, null, null);
                if (runtime == null)
                    return;

                string shutDownMessage = null;
                // The private shutdown message and stack are read only so they can be logged as a
                // warning. Any failure is ignored so that logging never blocks shutdown.
                shutDownMessage = (string)runtime.GetType().InvokeMember("_shutDownMessage", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.GetField, null, runtime, null);

                string shutDownStack = null;
                shutDownStack = (string)runtime.GetType().InvokeMember("_shutDownStack", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.GetField, null, runtime, null);

                EventLogLogger.LogWarning($"{shutDownMessage} {shutDownStack}");
            }
            catch (Exception)
            {

            }
        }

        public static string GetCurrentUserName(HttpContext context)
        {
            // This is a direct cast, so a missing item gives null. A null context throws a
            // NullReferenceException.
            return (string)context.Items[HttpContextItemKeyConstants.CurrentUser];
        }

        public static List<string> GetCurrentUserRoles(HttpContext context)
        {
            // For non-admin authenticated requests the item is always set, either to parsed roles
            // or to an empty list. For admin requests it is never set, so this returns null.
            return (List<string>)context.Items[HttpContextItemKeyConstants.CurrentUserRoles];
        }

        public static ConnectedUserInfo GetCurrentUserInfo(HttpContext context)
        {
            return context.Items[HttpContextItemKeyConstants.ConnectedUserInfo] as ConnectedUserInfo;
        }

        public static ConfigSetting GetCurrentConfigSetting(HttpContext context)
        {
            // A null context gets a fresh empty ConfigSetting. A context without the item still
            // gives null.
            if (context == null)
            {
                return new ConfigSetting();
            }

            return context.Items[HttpContextItemKeyConstants.ConfigSetting] as ConfigSetting;
        }

        protected void Application_AuthenticateRequest(Object sender, EventArgs e)
        {
           
            string username;

            string expectedUserName = ConfigurationManager.AppSettings["UserName"];
            string expectedPassword = ConfigurationManager.AppSettings["Password"];

            // Any path containing "connections", in any case, is treated as admin and checked
            // against AdminUserName and AdminPassword. For example, "/api/AwsConnections/Get"
            // counts as admin.
            bool isAdminRequest = Request.Path.ToLowerInvariant().Contains("connections");
            if (isAdminRequest)
            {
                expectedUserName = ConfigurationManager.AppSettings["AdminUserName"];
                expectedPassword = ConfigurationManager.AppSettings["AdminPassword"];
            }
                
            
            var authHeader = Request.Headers["Authorization"];
            const string Prefix = "Basic";
            if (string.IsNullOrEmpty(authHeader))
            {
                throw new UnauthorizedAccessException("Authorization header not found. Either username or password missing to access Vconnect Api");
            }

            // The header is split into at most two parts, and the scheme is compared ignoring
            // case, so "basic abc" passes.
            var split = authHeader.Split(new[] { ' ' }, 2);
            if (split.Length != 2 || !string.Equals(split[0], Prefix, StringComparison.InvariantCultureIgnoreCase))
            {
                throw new UnauthorizedAccessException($"Username or password not provided in the format '{Prefix}' to access Vconnect Api.Example :'{Prefix}  <BASE64 ENCODED KEY>' where key is base64 encoded combination of ApiKey:ApiSecret");
            }
            // extract username:password from the credentials
            authHeader = authHeader.Split(' ')[1];

            // An invalid Base64 value throws FormatException from Convert rather than
            // UnauthorizedAccessException. The split result is never null, and fewer than two
            // parts means there was no colon.
            var authData = Encoding.ASCII.GetString(Convert.FromBase64String(authHeader)).Split(':');
            if (authData == null || authData.Length < 2)
            {
                throw new UnauthorizedAccessException($"Failed to decode username or password,to access Vconnect Api");
            }
            username = authData[0];
            string password = authData[1];

            // For non-admin requests, a user other than the configured UserName can have a
            // per-user password setting. For example, user "acme" is checked against the app
            // setting "Password.acme".
            if (!isAdminRequest && !string.Equals(expectedUserName, username, StringComparison.OrdinalIgnoreCase))
            {
                var userPassword = ConfigurationManager.AppSettings[$"Password.{username}"];
                if (!string.IsNullOrEmpty(userPassword))
                {
                    expectedUserName = username;
                    expectedPassword = userPassword;
                }
            }

            ConfigSetting config = null;
            // If there is still no match, the cached config store is searched by username and its
            // ApiSecret becomes the expected value. The config found is kept for the refresh check
            // below.
            if (!isAdminRequest && (string.IsNullOrEmpty(expectedUserName) || !string.Equals(expectedUserName, username, StringComparison.OrdinalIgnoreCase)))
            {
                config = ConfigSettingDataStore.Data.FindWithId(ConfigSettingDataStore.Data.Get(), username);
                if (config != null && !string.IsNullOrEmpty(config.ApiSecret))
                {
                    expectedUserName = username;
                    expectedPassword = config.ApiSecret;
                }
            }

            // The expected password is treated as a stored hash checked with ValidateHash. The org
            // refresh below stores ComputeHash output in the same place.
            if (!string.Equals(expectedUserName, username, StringComparison.OrdinalIgnoreCase)
                            || !SecurityHelper.ValidateHash(password, expectedPassword))
            {
                // On a mismatch, org API settings are reloaded only when there is no cached config
                // or the cached one is more than five minutes old. For example, a config updated
                // at minute 0 can refresh only after minute 5.
                if (!isAdminRequest && (config == null || (config.DbConfigUpdatedTime.AddMinutes(5) < DateTime.UtcNow)))
                {
                    var orgSetting = OrgApiSettingsManager.Get(username);
                    if (orgSetting != null)
                    {
                        // key not found. Add it to cache
                        var newConfig = new ConfigSetting()
                        {
                            Name = orgSetting.ApiKey,
                            ApiSecret = SecurityHelper.ComputeHash(orgSetting.ApiSecret, 8),
                            DbSetting = new DatabaseSetting(orgSetting.DbConnectionString),
                            DbConfigUpdatedTime = DateTime.UtcNow,
                        };
                        // Any existing entry is deleted before AddOrUpdate, and LoadData then
                        // reloads the store so later lookups see the new secret.
                        if (ConfigSettingDataStore.Data.FindWithId(ConfigSettingDataStore.Data.Get(), orgSetting.ApiKey) != null)
                        {
                            ConfigSettingDataStore.Data.Delete(orgSetting.ApiKey);
                        }
                        ConfigSettingDataStore.Data.AddOrUpdate(newConfig);
                        ConfigSettingDataStore.Data.LoadData();

                        // The user now matches only if their name equals the org ApiKey, ignoring
                        // case.
                        expectedUserName = orgSetting.ApiKey;
                        expectedPassword = newConfig.ApiSecret;
                    }
                }

                if (!string.Equals(expectedUserName, username, StringComparison.OrdinalIgnoreCase)
                            || !SecurityHelper.ValidateHash(password, expectedPassword))
                {
                    // This is reached when neither the cached nor the refreshed credentials match.
                    // The message says whether the admin account was used.
                    throw new UnauthorizedAccessException($"Password mismatch for {Request.Path} call{(isAdminRequest ? " against admin username" : string.Empty)}");
                }
            }



            // Admin requests stop here. They record only the optional WapAdminUserName and get no
            // config, roles or user info in the context.
            if (isAdminRequest)
            {
                var userName2 = Request.Headers["AuthenticatedUserName"];
                if (!string.IsNullOrEmpty(userName2))
                {
                    this.Context.Items.Add(HttpContextItemKeyConstants.WapAdminUserName, userName2);
                }

                return;
            }
            
            this.Context.Items.Add(HttpContextItemKeyConstants.OrgName, username);

            // set the currentConfigSetting
            ConfigSetting currentConfigSetting = null;
            // A per-org connection string takes precedence over the store. For example, username
            // "Acme" looks up "SelbeLixVConnect_acme".
            var connectionString = string.Format("SelbeLixVConnect_{0}", username.ToLowerInvariant());
            var connection = ConfigurationManager.ConnectionStrings[connectionString];
            if (!string.IsNullOrEmpty(connection?.ConnectionString))
            {
                currentConfigSetting = new ConfigSetting();
                currentConfigSetting.DbSetting = new DatabaseSetting(connection.ConnectionString);
            }

            if (currentConfigSetting == null)
            {
                // Single-DB mode falls back to the default config. Multi-DB mode uses the store
                // entry for this username, which may be null.
                if (!multiDbConfigurer)
                {
                    currentConfigSetting = ConfigSettingDataStore.GetDefaultConfigSetting();
                }
                else
                {
                    currentConfigSetting = ConfigSettingDataStore.Data.FindWithId(ConfigSettingDataStore.Data.Get(), username);
                }
            }

            if (currentConfigSetting != null)
            {
                this.Context.Items.Add(HttpContextItemKeyConstants.ConfigSetting, currentConfigSetting);
                if (currentConfigSetting.DbSetting != null)
                {
                    // The ContextKey of a repository factory for this DB is stored, so later code
                    // can tell which DB the request uses.
                    this.Context.Items.Add(HttpContextItemKeyConstants.RepositoryKeySuffix, new VConnectRepositoryFactory(currentConfigSetting.DbSetting).ContextKey);
                }
            }

            // Setting the user name

            var actualUserName = Request.Headers["AuthenticatedUserName"];
            // CurrentUser is set only when the header is present, so GetCurrentUserName can return
            // null.
            if (!string.IsNullOrEmpty(actualUserName))
            {
                this.Context.Items.Add(HttpContextItemKeyConstants.CurrentUser, actualUserName);
            }

            List<string> roles = null;
            var rolesAssociated = Request.Headers["Roles"];
            if (!string.IsNullOrEmpty(rolesAssociated))
            {
                string stringValue;
                // The header is first treated as compressed Base64. If decompression fails for any
                // reason, the raw text is used instead.
                try
                {
                    // Compressed base 64
                    stringValue = rolesAssociated.DecompressBase64();
                }
                catch (Exception)
                {
                    stringValue = rolesAssociated; // uncompressed
                }
                // Splitting on ';' drops empty entries, so "Admin;;Reader" becomes Admin and
                // Reader.
                roles = stringValue.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).ToList();
                this.Context.Items.Add(HttpContextItemKeyConstants.CurrentUserRoles, roles);
            }
            else
            {
                // An empty list is stored so the roles item is always present for non-admin
                // requests.
                this.Context.Items.Add(HttpContextItemKeyConstants.CurrentUserRoles, new List<string>());
            }

            // When the Roles header is absent, roles is still null here, even though the context
            // holds an empty list.
            var userInfo = new ConnectedUserInfo(actualUserName, roles);
            this.Context.Items.Add(HttpContextItemKeyConstants.ConnectedUserInfo, userInfo);
        }

        /// <summary>
        /// The callback is registered only when validation is enabled. It then replaces any earlier
        /// process-wide callback, despite the method's name.
        /// </summary>
        public void SkipCertVerifications()
        {
            if (enableServerCertValidation)
            {
                // Removing before adding keeps at most one registration of this instance's handler
                // if the method runs again.
                ServicePointManager.ServerCertificateValidationCallback -= this.CustomValidateServerCertificate;
                ServicePointManager.ServerCertificateValidationCallback += this.CustomValidateServerCertificate;
            }
        }

        /// <summary>
        /// Configures DB from API configuration. It can open connections to all orgs for now.
        /// </summary>
        private void ConfigureDbFromDbConfiguration()
        {
            // This loops over every configured connection string, including any inherited from
            // machine-level configuration. Empty or invalid entries are skipped, and a failing
            // entry is logged without stopping the loop.
            for (var i = 0; i < ConfigurationManager.ConnectionStrings.Count; ++i)
            {  
                var connectionString = ConfigurationManager.ConnectionStrings[i];
                try
                {
                    if (string.IsNullOrEmpty(connectionString?.ConnectionString)
                        || !DbConfigurer.IsValidDbSetting(new DatabaseSetting(connectionString.ConnectionString)))
                    {
                        continue;
                    }

                    WebAppLifecycleEventHandler.OnApplicationStart(new VConnectRepositoryFactory(connectionString.ConnectionString));
                }
                catch (Exception ex)
                {
                    EventLogLogger.LogError($"Configures DB - for {connectionString?.Name}, Error {ex}");
                }
            }

            // Org API settings can name extra databases, and these are initialised the same way
            // after the connection strings.
            var settings = OrgApiSettingsManager.Get();
            if (settings != null)
            {
                foreach(var setting in settings)
                {
                    try
                    {
                        if (string.IsNullOrEmpty(setting.DbConnectionString)
                            || !DbConfigurer.IsValidDbSetting(new DatabaseSetting(setting.DbConnectionString)))
                        {
                            continue;
                        }

                        WebAppLifecycleEventHandler.OnApplicationStart(new VConnectRepositoryFactory(setting.DbConnectionString));
                    }
                    catch (Exception ex)
                    {
                        EventLogLogger.LogError($"Configures DB - Org Settings DB {setting.ApiKey}, Error {ex}");
                    }   
                }
            }
        }

        /// <summary>
        /// Releases the DB configuration of every configured connection string.
        /// </summary>
        private void DropConfigureDbFromDbConfiguration()
        {
            // Unlike startup, this checks only for empty strings and has no per-entry try block.
            // An exception stops the loop and is logged by Application_End.
            for (var i = 0; i < ConfigurationManager.ConnectionStrings.Count; ++i)
            {
                var connectionString = ConfigurationManager.ConnectionStrings[i];
                if (string.IsNullOrEmpty(connectionString?.ConnectionString))
                {
                    continue;
                }

                WebAppLifecycleEventHandler.OnApplicationEnd(new VConnectRepositoryFactory(connectionString.ConnectionString));
            }
        }

        private bool CustomValidateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            // A certificate is accepted only when the platform reported no SSL policy errors.
            return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
        }
    }
}
