/*
 * Serves the database configuration and its related settings over Web API. Get builds a
 * DBConfigSettingOut from the stored ConfigSetting plus the additional and SMTP settings read from
 * the database, and reports configuration problems in flags and messages rather than always
 * failing. The server caches its result for 10 seconds, and each action marked
 * InvalidateCacheOutput(nameof(Get)) clears that cache. Each state-changing action except
 * GetAppSetting first passes through ValidateIsConfigSettingUpdateAllowed, which reads an app
 * setting once and keeps the answer in a static field for all controller instances.
 * UpdateAdditionalSettings validates the request, fills blank passwords from the stored ones,
 * tests server connections, saves, and then resets the additional settings held by ConfigSetting.
 */
namespace SelbeLix.WAP.VConnect.Api.Controllers
{
    using System;
    using ApiClient = WAP.VConnect.ApiClient;
    using SelbeLix.WAP.Common.Extensions;
    using SelbeLix.WAP.Common.PowerShell;
    using SelbeLix.WAP.VConnect.Api.DataContext;
    using SelbeLix.WAP.VConnect.Common;
    using SelbeLix.WAP.VConnect.DataContracts.Email;
    using SelbeLix.WAP.VConnect.DataContracts.IRepository;
    using System.Web.Http;
    using WebAPI.OutputCache;
    using SelbeLix.WAP.Common;
    using Trisul.Workflows.WorkflowHost;
    using SelbeLix.WAP.VConnect.Api.Service;
    using Constants = SelbeLix.WAP.Common.Constants;

    /// <summary>
    /// Configuration Controller
    /// </summary>
    public class ConfigController : VConnectCommonController
    {
        /// <summary>
        /// Enable Action values cache
        /// </summary>
        private static bool? enableActionValues;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigController"/> class.
        /// </summary>
        public ConfigController()
        {
        }

        /// <summary>
        /// Never returns null: it takes the controller's Config, then the data store's default, and
        /// then a new empty ConfigSetting. Each call evaluates this again, so callers that call it
        /// several times may not get the same instance when neither source has one.
        /// </summary>
        private ConfigSetting GetConfigSetting()
        {
            ConfigSetting configSetting = this.Config ?? ConfigSettingDataStore.GetDefaultConfigSetting();
            if (null == configSetting)
            {
                configSetting = new ConfigSetting();
            }

            return configSetting;
        }

        /// <summary>
        /// Gets the configuration.
        /// </summary>
        /// <returns>Returns configuration</returns>
        [HttpGet]
        [CacheOutput(ServerTimeSpan = 10)]
        public ApiClient.DataContracts.DBConfigSettingOut Get()
        {
            // An invalid database setting does not fail at once when a DbSetting object exists. It
            // still reads the additional and SMTP settings through a repository session so the
            // caller can show them with the error.
            if (!this.GetConfigSetting().IsDbSettingsValid)
            {
                var message = this.GetConfigSetting().GetDBInfo();
                var setting = this.GetConfigSetting().DbSetting;
                if (null != setting)
                {
                    IVConnectRepositoryFactory aFactory = new VConnectRepositoryFactory(setting);
                    using (var session = aFactory.Create())
                    {
                        // CreateDbSettingOut copies the stored status first. The two lines below
                        // then replace the message with the GetDBInfo text and force the success
                        // flag to false.
                        var dBConfigSettingOut = CreateDbSettingOut(this.GetConfigSetting(), session.GetAdditionalAndSmtpSettings());
                        dBConfigSettingOut.DbConfigErrorMessage = message;
                        dBConfigSettingOut.IsDbConfigurationSuccess = false;

                        return dBConfigSettingOut;
                    }
                }

                // Reached only when DbSetting is null, so there is no connection to try, and the
                // DB info text becomes the error.
                throw new SelbeLixOpError(message);
            }
            else
            {
                // We would be here only if info can be queried from the database and not otherwise.
                var configSetting = this.GetConfigSetting();

                ApiClient.DataContracts.DBConfigSettingOut dBConfigSettingOut;

                // The context is disposed before the checks below, which only touch the copied
                // output object and do not query the database again.
                using (var context = configSetting.GetDataContext())
                {
                    var additionalAndSmtpSettings = context.GetAdditionalAndSmtpSettings();
                    dBConfigSettingOut = CreateDbSettingOut(configSetting, additionalAndSmtpSettings);
                }

                var additionalConfigSettingsOut = dBConfigSettingOut.AdditionalSettings;
                // A vSphere configuration without a machine name is marked as failed. The returned
                // form is then pre-filled with defaults: this machine's name, port 5985, no SSL,
                // user "administrator", and both backup kinds disabled. These values change only
                // the response and are never saved.
                if (additionalConfigSettingsOut.IsConfigureVSphereSettings && string.IsNullOrEmpty(additionalConfigSettingsOut.VSpherePowerShellMachineName))
                {
                    dBConfigSettingOut.IsAdditionalSettingsSuccess = false;
                    dBConfigSettingOut.DbConfigErrorMessage = Constants.AdditionalSettingsReconfigurationMessage;
                    additionalConfigSettingsOut.VSpherePowerShellMachineName = System.Environment.MachineName;
                    additionalConfigSettingsOut.VSpherePowerShellIsUseSSL = false;
                    additionalConfigSettingsOut.VSpherePowerShellPort = 5985;
                    additionalConfigSettingsOut.VSpherePowerShellUserName = "administrator";
                    additionalConfigSettingsOut.IsHyperVBackupsEnabled = false;
                    additionalConfigSettingsOut.IsVMwareBackupsEnabled = false;
                    additionalConfigSettingsOut.BackupServerPort = 5985;
                    additionalConfigSettingsOut.BackupServerIsUseSSL = false;
                }
                else
                {
                    dBConfigSettingOut.IsAdditionalSettingsSuccess = true;
                }

                var smtpSettingsOut = additionalConfigSettingsOut.SmtpSettingsOut;
                // Both this check and the vSphere check write the same reconfiguration message, so
                // a client cannot tell from the message alone which one failed. It must read
                // IsAdditionalSettingsSuccess and IsSmtpSettingsSuccess.
                if (smtpSettingsOut.IsConfigureSmtpSettings && string.IsNullOrEmpty(smtpSettingsOut.SMTPHost))
                {
                    dBConfigSettingOut.IsSmtpSettingsSuccess = false;
                    dBConfigSettingOut.DbConfigErrorMessage = Constants.AdditionalSettingsReconfigurationMessage;
                }
                else
                {
                    dBConfigSettingOut.IsSmtpSettingsSuccess = true;
                }

                return dBConfigSettingOut;
            }
        }

        /// <summary>
        /// Returns null in two cases: when the database setting is invalid and when no row matches
        /// group and key. It needs no update permission, unlike the actions that write.
        /// </summary>
        [HttpGet]
        public ApiClient.DataContracts.AppSettingInfo GetAppSetting(string group, string key)
        {
            if (!this.GetConfigSetting().IsDbSettingsValid)
            {
                return null;
            }

            using (var context = this.GetDataContext())
            {
                var data = context.GetAppSetting(group, key);
                if (null == data)
                {
                    return null;
                }

                var res = new ApiClient.DataContracts.AppSettingInfo(data);
                // The value is blanked for encrypted settings and for any key that contains the
                // Password or Secret constant, compared case-insensitively through ToLower. The
                // key check short-circuits after IsEncrypted, so an encrypted setting is masked
                // without looking at its key.
                if (res.IsEncrypted || key.ToLower().Contains(Constants.Password.ToLower()) || key.ToLower().Contains(Constants.Secret.ToLower()))
                {
                    res.Value = null;
                }

                return res;
            }
        }

        /// <summary>
        /// The permission check runs before the database check. A disallowed caller therefore gets
        /// an exception, while an allowed caller with an invalid database gets a silent no-op. This
        /// action does not invalidate the cached Get result.
        /// </summary>
        [HttpPost]
        public void AddOrUpdateAppSetting(ApiClient.DataContracts.AppSettingInfo appSettingInfo)
        {
            ValidateIsConfigSettingUpdateAllowed();

            if (!this.GetConfigSetting().IsDbSettingsValid)
            {
                return;
            }

            using (var context = this.GetDataContext())
            {
                // Passes the request's IsEncrypted flag straight through, with the literal "Admin"
                // as the last argument.
                context.AddOrUpdateAppSetting(appSettingInfo.Group, appSettingInfo.Key, appSettingInfo.Value, appSettingInfo.IsEncrypted, "Admin");
            }
        }

        /// <summary>
        /// Sets the configuration.
        /// </summary>
        /// <param name="dbSetting">The database setting.</param>
        [InvalidateCacheOutput(nameof(Get))]
        [HttpPost]
        public void Post(DatabaseSetting dbSetting)
        {
            // Post and Put behave the same: both hand the current ConfigSetting and the new
            // DatabaseSetting to DbConfigurer.UpdateAndConfigureDb. The attribute then drops the
            // cached Get result so the next read shows the change.
            ValidateIsConfigSettingUpdateAllowed();

            DbConfigurer.UpdateAndConfigureDb(this.GetConfigSetting(), dbSetting);
        }

        /// <summary>
        /// Update Configuration
        /// </summary>
        /// <param name="dbSetting">database setting</param>
        [HttpPut]
        [InvalidateCacheOutput(nameof(Get))]
        public void Put(DatabaseSetting dbSetting)
        {
            ValidateIsConfigSettingUpdateAllowed();

            DbConfigurer.UpdateAndConfigureDb(this.GetConfigSetting(), dbSetting);
        }

        /// <summary>
        /// Delete Configuration
        /// </summary>
        [InvalidateCacheOutput(nameof(Get))]
        [HttpDelete]
        public void Delete()
        {
            // Clearing DbSetting and persisting through ConfigSettingDataStore makes
            // IsDbSettingsValid-dependent actions return null or no-op afterwards, and makes Get
            // throw when it finds no DbSetting.
            ValidateIsConfigSettingUpdateAllowed();

            // Set Db Setting to null
            this.GetConfigSetting().DbSetting = null;
            ConfigSettingDataStore.Data.Update(this.GetConfigSetting());
        }

        /// <summary>
        /// Gets EnabledFeatures from Db
        /// </summary>
        /// <returns>Returns 'ProductFeatures'</returns>
        [HttpGet]
        [CacheOutput(ServerTimeSpan = 600)]
        public ApiClient.DataContracts.ProductFeatures GetEnabledFeatures()
        {
            // Cached for 600 seconds on the server, and no action in this controller invalidates
            // it, so a feature change can take up to ten minutes to show here.
            if (!this.GetConfigSetting().IsDbSettingsValid)
            {
                return null;
            }

            var repo = new VConnectRepositoryFactory(this.GetConfigSetting().DbSetting);
            // The service reads the features through a repository factory built from the stored
            // DbSetting, with isAdmin set to true.
            var productLicenseService = new ProductLicenseService(repo, isAdmin: true);
            return productLicenseService.GetEnabledFeatures();
        }

        /// <summary>
        /// Resets the rms context.
        /// </summary>
        [InvalidateCacheOutput(nameof(Get))]
        [HttpPost]
        public void ResetRmsContext()
        {
            ValidateIsConfigSettingUpdateAllowed();

            // Uses the base controller's RepositoryFactory rather than building one from the
            // current ConfigSetting the way GetEnabledFeatures does.
            WebAppLifecycleEventHandler.ResetAndAddRmsContext(this.RepositoryFactory);
        }

        /// <summary>
        /// Initialize Database (creates the tables. fails if already exist)
        /// </summary>
        [InvalidateCacheOutput(nameof(Get))]
        [HttpPost]
        public string InitializeDatabase()
        {
            ValidateIsConfigSettingUpdateAllowed();

            // Returns whatever string ConfigSetting.InitializeDatabase produces, and clears the
            // cached Get result afterwards.
            return this.GetConfigSetting().InitializeDatabase();
        }

        /// <summary>
        /// Updates the additional settings.
        /// </summary>
        /// <param name="additionalSettings">The additional settings.</param>
        [InvalidateCacheOutput(nameof(Get))]
        [HttpPost]
        public void UpdateAdditionalSettings(ApiClient.DataContracts.AdditionalConfigSettings additionalSettings)
        {
            // The order matters. Required fields are checked while blank passwords are still
            // allowed, then stored passwords are merged in, then connections are tested with the
            // merged credentials, then data is saved. Testing before the merge would reject a
            // request that relies on a stored password.
            ValidateIsConfigSettingUpdateAllowed();

            using (var context = this.GetConfigSetting().GetDataContext())
            {
                // The stored settings are read once and serve two purposes: deciding whether a
                // blank password is allowed and supplying the values the merge below copies in.
                var existingAdditionalSettings = context.GetAdditionalSettings();

                // The vSphere password is not required here. It is checked after the merge,
                // because a stored password may fill it.
                if (additionalSettings.IsConfigureVSphereSettings)
                {
                    if (string.IsNullOrEmpty(additionalSettings.VSpherePowerShellMachineName) || string.IsNullOrEmpty(additionalSettings.VSpherePowerShellUserName))
                    {
                        SelbeLixOpError.Throw("PowerShell Server machine name and user name cannot be empty", null);
                    }
                }

                // The backup server name and user are needed when either backup kind is on. A
                // blank password is accepted only when a non-empty one is already stored, e.g.
                // blank request plus stored "x" passes, while blank plus blank fails.
                if (additionalSettings.IsHyperVBackupsEnabled || additionalSettings.IsVMwareBackupsEnabled)
                {
                    if (string.IsNullOrEmpty(additionalSettings.BackupServerName) || string.IsNullOrEmpty(additionalSettings.BackupUserName))
                    {
                        SelbeLixOpError.Throw("Backup Server details cannot be empty", null);
                    }

                    if (string.IsNullOrEmpty(additionalSettings.BackupPassword))
                    {
                        if (existingAdditionalSettings == null || string.IsNullOrEmpty(existingAdditionalSettings.BackupPassword))
                        {
                            SelbeLixOpError.Throw("Backup Password cannot be empty", null);
                        }
                    }
                }

                // Hyper-V backups also need SPF and VMM details. Each password follows the same
                // rule of blank-only-if-stored.
                if (additionalSettings.IsHyperVBackupsEnabled)
                {
                    if (string.IsNullOrEmpty(additionalSettings.SPFServerUrl) || string.IsNullOrEmpty(additionalSettings.SPFServerUsername))
                    {
                        SelbeLixOpError.Throw("SPF Server details cannot be empty for Hyper-V Backups", null);
                    }

                    if (string.IsNullOrEmpty(additionalSettings.SPFServerPassword))
                    {
                        if (existingAdditionalSettings == null || string.IsNullOrEmpty(existingAdditionalSettings.SPFServerPassword))
                        {
                            SelbeLixOpError.Throw("SPF server password cannot be empty", null);
                        }
                    }

                    if (string.IsNullOrEmpty(additionalSettings.VMMServerName) || string.IsNullOrEmpty(additionalSettings.VMMServerUsername))
                    {
                        SelbeLixOpError.Throw("VMM Server details cannot be empty for Hyper-V Backups", null);
                    }

                    if (string.IsNullOrEmpty(additionalSettings.VMMServerPassword))
                    {
                        if (existingAdditionalSettings == null || string.IsNullOrEmpty(existingAdditionalSettings.VMMServerPassword))
                        {
                            SelbeLixOpError.Throw("VMM Server password cannot be empty", null);
                        }
                    }
                }

                // Blank passwords in the request mean "keep the stored one". The carry-over
                // happens whenever additional settings were saved before.
                if (existingAdditionalSettings != null)
                {
                    var backupPassword = existingAdditionalSettings.BackupPassword;
                    var powerShellPassword = existingAdditionalSettings.VSpherePowerShellPassword;
                    var spfServerPassword = existingAdditionalSettings.SPFServerPassword;
                    var vmmServerPassword = existingAdditionalSettings.VMMServerPassword;

                    // Overwrite Password with existing passwords if no password has been submitted.
                    if (string.IsNullOrEmpty(additionalSettings.BackupPassword))
                    {
                        additionalSettings.BackupPassword = backupPassword;
                    }

                    if (string.IsNullOrEmpty(additionalSettings.VSpherePowerShellPassword))
                    {
                        additionalSettings.VSpherePowerShellPassword = powerShellPassword;
                    }

                    if (string.IsNullOrEmpty(additionalSettings.SPFServerPassword))
                    {
                        additionalSettings.SPFServerPassword = spfServerPassword;
                    }

                    if (string.IsNullOrEmpty(additionalSettings.VMMServerPassword))
                    {
                        additionalSettings.VMMServerPassword = vmmServerPassword;
                    }
                }
                // Runs after the merge, so an empty vSphere password here means the password is
                // missing from both the request and the stored settings.
                if (additionalSettings.IsConfigureVSphereSettings && string.IsNullOrEmpty(additionalSettings.VSpherePowerShellPassword))
                {
                    // Throwing this exception means that no VSphere password was submitted or stored
                    // So the passwords must not be encrypted and hence if the more passwords are empty
                    // the error messages need to reflect empty password.
                    if (string.IsNullOrEmpty(additionalSettings.VSpherePowerShellMachineName))
                    {
                        SelbeLixOpError.Throw("Backup PowerShell Server machine name cannot be empty", null);
                    }

                    if (string.IsNullOrEmpty(additionalSettings.VSpherePowerShellUserName))
                    {
                        SelbeLixOpError.Throw("Backup PowerShell Server user name cannot be empty", null);
                    }

                    if (string.IsNullOrEmpty(additionalSettings.VSpherePowerShellPassword))
                    {
                        SelbeLixOpError.Throw("Backup PowerShell Server password cannot be empty", null);
                    }
                }

                // Validate Server Names and Credentials
                string errorMessage = null;

                // Checks the vSphere PowerShell server in a 32-bit shell with the merged password.
                // The error text from IsValid is appended to the message.
                if (additionalSettings.IsConfigureVSphereSettings &&
                    !ScriptServerInfo.IsValid(
                        additionalSettings.VSpherePowerShellMachineName,
                        additionalSettings.VSpherePowerShellUserName,
                        additionalSettings.VSpherePowerShellPassword,
                        additionalSettings.VSpherePowerShellIsUseSSL,
                        additionalSettings.VSpherePowerShellPort,
                        isUse32BitShell: true,
                        out errorMessage))
                {
                    SelbeLixOpError.Throw("Unable to connect to VSphere PowerShell Server: " + errorMessage, null);
                }

                // The backup server is tested in a non-32-bit shell whenever either backup kind is
                // enabled. The SPF and VMM credentials checked above are not tested for a
                // connection here.
                if (additionalSettings.IsHyperVBackupsEnabled || additionalSettings.IsVMwareBackupsEnabled)
                {
                    // SPF and SPF VMM details would need to be validated when the service is used.
                    if (!ScriptServerInfo.IsValid(
                        additionalSettings.BackupServerName,
                        additionalSettings.BackupUserName,
                        additionalSettings.BackupPassword,
                        additionalSettings.BackupServerIsUseSSL,
                        additionalSettings.BackupServerPort,
                        isUse32BitShell: false,
                        out errorMessage))
                    {
                        SelbeLixOpError.Throw("Unable to connect to Backup Server: " + errorMessage, null);
                    }
                }

                // A blank scripts folder falls back to the application's base directory, so the
                // saved settings always hold a folder path.
                additionalSettings.ScriptsFolder = string.IsNullOrEmpty(additionalSettings.ScriptsFolder) ? AppDomain.CurrentDomain.BaseDirectory : additionalSettings.ScriptsFolder;

                // Saves the additional settings before the SMTP checks below. An SMTP error raised
                // afterwards therefore leaves these settings already stored and skips the reset of
                // the cached settings at the end.
                context.SaveAdditionalSettings(additionalSettings);

                // Now handle the Smtp Settings.
                var smtpSettings = additionalSettings.SmtpSettings;
                // Reads the stored settings under the "SMTP" group before checking whether the
                // request has SMTP settings at all.
                var existingSmtpSettings = context.GetSmtpAppSettings("SMTP");
                if (null != smtpSettings)
                {
                    // The stored SMTP password is carried over only when the request's password is
                    // blank and the stored one is non-empty. The required-field checks below then
                    // see the merged value.
                    if (null != existingSmtpSettings && !string.IsNullOrEmpty(existingSmtpSettings.SMTPPassword) && string.IsNullOrEmpty(smtpSettings.SMTPPassword))
                    {
                        smtpSettings.SMTPPassword = existingSmtpSettings.SMTPPassword;
                    }

                    // With IsConfigureSmtpSettings off, the SMTP settings are saved with no field
                    // or validity checks.
                    if (smtpSettings.IsConfigureSmtpSettings)
                    {
                        if (string.IsNullOrEmpty(smtpSettings.SMTPHost))
                        {
                            SelbeLixOpError.Throw("SMTP Host cannot be empty", null);
                        }

                        if (string.IsNullOrEmpty(smtpSettings.SMTPUserId))
                        {
                            SelbeLixOpError.Throw("SMTP UserID cannot be empty", null);
                        }

                        if (string.IsNullOrEmpty(smtpSettings.SMTPPassword))
                        {
                            SelbeLixOpError.Throw("SMTP Password cannot be empty", null);
                        }

                        // Runs only after host, user ID and password are present, so the error
                        // from IsSettingsValid covers problems other than missing fields.
                        if (!smtpSettings.IsSettingsValid)
                        {
                            SelbeLixOpError.Throw("SMTP Settings seems to be incorrect", null);
                        }
                    }

                    context.SaveSmtpSettings(smtpSettings);
                }
            }

            // Now reset the config setting for additional and smtp settings.
            this.GetConfigSetting().ResetAdditionalSettings();
        }

        /// <summary>
        /// Reads the app setting under EnableUpateAndInitDbActionKey, with "False" as the default,
        /// and caches the value only when bool.TryParse succeeds. For example, "true" is cached,
        /// and later changes to the setting are not seen until the process restarts. A value like
        /// "yes" never parses, so the setting is re-read on every call and the action is always
        /// denied.
        /// </summary>
        protected static void ValidateIsConfigSettingUpdateAllowed()
        {
            if (!enableActionValues.HasValue)
            {
                bool result;
                if (bool.TryParse(Utils.TryGetAppSetting(Constants.EnableUpateAndInitDbActionKey, bool.FalseString), out result))
                {
                    enableActionValues = result;
                }
            }

            // The check `!= true` covers both an unset cache and false, so access is denied unless
            // the setting parsed to true.
            if (enableActionValues != true)
            {
                throw new Exception("Update and Initialize Db actions are not allowed.");
            }
        }

        /// <summary>
        /// Expects the settings object to be an ApiClient AdditionalConfigSettings, because the
        /// SmtpSettings cast below depends on it. The AdditionalSettings created in the initializer
        /// is replaced by the clone further down.
        /// </summary>
        private static ApiClient.DataContracts.DBConfigSettingOut CreateDbSettingOut(ConfigSetting configSetting, VConnect.Public.Contracts.IAdditionalConfigSettings session)
        {
            var config = new ApiClient.DataContracts.DBConfigSettingOut()
            {
                Name = configSetting.Name,
                DbConfigErrorMessage = configSetting.DbConfigErrorMessage,
                DbConfigUpdatedTime = configSetting.DbConfigUpdatedTime,
                IsDbConfigurationSuccess = configSetting.IsDbConfigurationSuccess,
                AdditionalSettings = new ApiClient.DataContracts.AdditionalConfigSettingsOut()
            };

            // Only the database name, server, integrated-security flag and user name are copied
            // from DbSetting. No database password is put in the response.
            if (null != configSetting.DbSetting)
            {
                config.DatabaseName = configSetting.DbSetting.DatabaseName;
                config.ServerName = configSetting.DbSetting.ServerName;
                config.UseIntegratedSecurity = configSetting.DbSetting.UseIntegratedSecurity;
                config.UserName = configSetting.DbSetting.UserName;
            }

            // CloneFrom builds the output copy of the additional settings. The SMTP part is then
            // set on that copy through config.AdditionalSettings.
            var additionalSettingsOut = ApiClient.DataContracts.AdditionalConfigSettingsOut.CloneFrom(session);
            config.AdditionalSettings = additionalSettingsOut;

            var smtpSettings = ((ApiClient.DataContracts.AdditionalConfigSettings)session).SmtpSettings;
            // The SMTP output copies the host, port, user ID, SSL flag and
            // IsConfigureSmtpSettings, but not the password. Get therefore never returns the
            // stored SMTP password, and UpdateAdditionalSettings relies on a blank submission to
            // keep it.
            var smtpSettingsOut = new VConnect.DataContracts.Email.SmtpSettingsOut()
            {
                IsConfigureSmtpSettings = smtpSettings.IsConfigureSmtpSettings,
                SMTPHost = smtpSettings.SMTPHost,
                SMTPPort = smtpSettings.SMTPPort,
                SMTPUserId = smtpSettings.SMTPUserId,
                SMTPIsUseSSL = smtpSettings.SMTPIsUseSSL
            };

            config.AdditionalSettings.SmtpSettingsOut = smtpSettingsOut;

            return config;
        }
    }
}
