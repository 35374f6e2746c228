/*
 * Builds the database settings shown to the admin UI, with secrets removed, and attaches a
 * diagnostic in the DBErrorMessage and DoesDBRequireUpgrade entries. GetSafeRPDBSettings takes
 * values from the current request's or deployment's DatabaseSetting, or else from the local
 * key-value store. GetDBSettings then runs a chain of checks: configuration found, connection
 * validated, repository initialized and version matching. The first failure overwrites the error
 * entries and returns early, so a null error message means every check passed.
 */
using System;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.DataContracts;

namespace SelbeLix.Billing.WAP.Services
{
    using SelbeLix.WAP.Common;

    internal class DBSettingsHelper
    {
        public static RPSettings GetDBSettings(ISelbeLixBillingRepositoryFactory factory)
        {
            var rpSettings = GetSafeRPDBSettings();

            // Order matters here: with an empty store both checks fail, and testing presence first
            // reports the setup message rather than the unsuccessful-configuration one.
            if (RPSettingsService.IsWapDeployment() && !RPSettingsService.IsDBConfigurationFoundInStore())
            {
                // settings missing
                rpSettings["DBErrorMessage"] = "DB settings not setup. Please configure it in U&B Settings page in Admin Portal.";
                return rpSettings;
            }

            if (RPSettingsService.IsWapDeployment() && !RPSettingsService.IsDBConnectionSettingsValid())
            {
                // settings present but not successful
                rpSettings["DBErrorMessage"] = "DB configuration was not successful. Please check the settings entered and save again.";
                return rpSettings;
            }

            if (factory == null)
            {
                // Reached outside WAP deployments, or when no factory was supplied. The three
                // flags are echoed so the cause can be told apart.
                rpSettings["DBErrorMessage"] = string.Format("DB not initialized. Unable to determine DB Settings. IsWapDeployment: {0}. IsDBConfigurationFoundInStore: {1}. IsDBConnectionSettingsValid: {2}", RPSettingsService.IsWapDeployment(), RPSettingsService.IsDBConfigurationFoundInStore(), RPSettingsService.IsDBConnectionSettingsValid());
                return rpSettings;
            }

            // connect and check if everything is present...
            using (ISelbeLixBillingRepository repo = factory.Create())
            {
                repo.Initialize(false, false);

                if (!repo.IsFullyInitialized)
                {
                    // These indexer writes replace the default entries that GetSafeRPDBSettings
                    // always adds.
                    rpSettings["DoesDBRequireUpgrade"] = repo.DoesDBRequireUpgrade.ToString();
                    rpSettings["DBErrorMessage"] = repo.InitializationErrorMessage;
                    return rpSettings;
                }

                var dbStatus = RPSettingsService.GetDbVersionStatus(repo);
                if (!dbStatus.IsLatestDbVersion)
                {
                    // Example: with no stored DatabaseVersion the actual version is 0, which is
                    // below the expected one, so the database is named. A stored version above the
                    // expected one points at the API service instead.
                    var whichToUpgrade = dbStatus.ActualVersion < dbStatus.ExpectedVersion ? "U&B Database" : "IIS API Service";

                    var message = string.Format("Expected DB Version: {0}, Found: {1}. Please upgrade {2} the to latest.", dbStatus.ExpectedVersion, dbStatus.ActualVersion, whichToUpgrade);

                    // Any version mismatch forces the upgrade flag to True, whatever the
                    // repository itself reports.
                    rpSettings["DoesDBRequireUpgrade"] = "True";
                    rpSettings["DBErrorMessage"] = message;
                    return rpSettings;
                }

                if (!dbStatus.IsContextFullyInitialized)
                {
                    var message = string.Format("DB Context couldn't be initialized. Error: {0}", dbStatus.ContextInitilizationError);
                    rpSettings["DoesDBRequireUpgrade"] = dbStatus.DoesDBRequireUpgrade.ToString();
                    rpSettings["DBErrorMessage"] = message;
                    return rpSettings;
                }
            }

            return rpSettings;
        }

        /// <summary>
        /// Copies only non-secret values. A DatabaseSetting contributes server, integrated-security
        /// flag, name and user but never its password, and the key-value store branch drops
        /// Passphrase and DatabasePassword.
        /// </summary>
        public static RPSettings GetSafeRPDBSettings()
        {
            var rpSettings = new RPSettings();
            string errMessage = null;

            var dbSetting = RPSettingsService.GetDatabaseSettingForCurrentThread();
            if (dbSetting != null)
            {
                GetSafeRPDBSettingsFromDBSetting(dbSetting, rpSettings);
            }
            else
            {
                // try reading from data store (default meaning local to this server)
                // so that UI can prefill values which dont get overridden if they are already set
                RPSettings dbSettings = RPSettingsService.GetDefaultKeyValueDataStoreRpSettings();
                // The store is used only if it holds a DatabasePassword entry, even though that
                // entry is then left out of the copy.
                if (!dbSettings.IsNullOrEmpty() && dbSettings.ContainsKey("DatabasePassword"))
                {
                    foreach (var pair in dbSettings)
                    {
                        switch (pair.Key)
                        {
                            case "Passphrase":
                            case "DatabasePassword":
                                break;
                            default:
                                rpSettings.Add(new RPSetting(pair.Key, pair.Value));
                                break;
                        }
                    }
                }
                else
                {
                    errMessage = "DB Settings not found.";
                }
            }

            // Both entries are always added, which lets GetDBSettings replace them by indexer
            // later; a null error message means settings were found.
            rpSettings.Add("DBErrorMessage", errMessage);
            rpSettings.Add("DoesDBRequireUpgrade", "False");

            return rpSettings;
        }

        private static void GetSafeRPDBSettingsFromDBSetting(DatabaseSetting dbSetting, RPSettings rpSettings)
        {
            rpSettings.Add("DatabaseServer", dbSetting.ServerName);
            rpSettings.Add("DatabaseUseIntegratedSecurity", dbSetting.UseIntegratedSecurity.ToString());
            rpSettings.Add("DatabaseName", dbSetting.DatabaseName);
            rpSettings.Add("DatabaseUser", dbSetting.UserName);
            // Settings taken from a DatabaseSetting are reported as successfully configured
            // without any connection test.
            rpSettings.Add("IsDBConfigurationSuccess", true.ToString());
        }
    }
}
