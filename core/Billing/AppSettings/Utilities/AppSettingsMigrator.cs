/*
 * Encrypts sensitive settings that were stored in plain text. It finds every concrete settings
 * group class in the loaded assemblies, loads all stored settings once, and for each class
 * re-encodes each unencrypted row whose group and key match one of its properties, using the same
 * rules as an admin save. Assemblies that fail to give up their types are skipped, with warnings
 * only in debug builds, while a failure listing assemblies is logged and rethrown. Without a
 * configured passphrase no row changes.
 */
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.Settings;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace SelbeLix.Billing.AppSettings.Utilities
{
    internal class AppSettingsMigrator
    {
        public static void MigrateAllSettings(ISelbeLixBillingRepository repo, string logSourceName)
        {
            Type interfaceType = typeof(ISettingsGroupModel);

            List<Type> appSettingTypes = new List<Type>();

            try
            {
                foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    try
                    {
                        // Concrete classes only, so the abstract BaseSettingsGroupModel is
                        // skipped; non-public groups such as DomainUserSettings are found too,
                        // since GetTypes returns them.
                        var assemblyTypes = assembly.GetTypes().Where(p => interfaceType.IsAssignableFrom(p) && p.IsClass && !p.IsAbstract).ToList();
                        appSettingTypes.AddRange(assemblyTypes);
                    }
                    catch (ReflectionTypeLoadException ex)
                    {
                        if (BillingBuildConfigurationHelper.IsDebug())
                        {
                            var loaderExceptions = string.Join(",", ex.LoaderExceptions?.Select(e => e?.ToString()));
                            Log.WriteWarning(logSourceName, $"ReflectionTypeLoadException while getting types from assembly: '{assembly}'. Error: '{ex}'. LoaderExceptions: '{loaderExceptions}'.");
                        }
                    }
                    catch (TypeLoadException ex)
                    {
                        if (BillingBuildConfigurationHelper.IsDebug())
                        {
                            Log.WriteWarning(logSourceName, $"TypeLoadException while getting types from assembly: '{assembly}'. Error: '{ex}'");
                        }
                    }
                    catch (Exception ex)
                    {
                        if (BillingBuildConfigurationHelper.IsDebug())
                        {
                            Log.WriteWarning(logSourceName, $"Exception while getting types from assembly: '{assembly}'. Error: '{ex}'");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteError(logSourceName, "Exception while getting assemblies for MigrateAllSettings.\nException:\n{0}", ex.ToString());
                throw;
            }

            // Loaded once and shared, so every class pass edits the same row objects.
            List<IAppSettingData> settingsInDb = repo.GetAppSettings().ToList();
            string passphrase = AppSettingsHelper.GetPassphrase();

            foreach (Type appSettingType in appSettingTypes)
            {
                // Same fallback category that SaveAppSettings uses, so rows saved without an
                // explicit category are matched.
                string defaultCategoryName = appSettingType.Name;
                MigrateAppSettingsToEncrypted(repo, appSettingType, defaultCategoryName, settingsInDb, passphrase, logSourceName);
            }
        }

        private static void MigrateAppSettingsToEncrypted(ISelbeLixBillingRepository repo,
            Type classType, string defaultCategoryName, List<IAppSettingData> settingsInDb,
            string passphrase, string logSourceName)
        {
            // Nothing can be encrypted without a passphrase, so the pass ends before touching rows
            // or saving.
            if (passphrase == null)
            {
                return;
            }

            // Holds every stored row, not just this class's; matching by group and key below
            // filters them.
            var classSettingsInDb = settingsInDb.ToList();
            if (classSettingsInDb.IsNullOrEmpty())
            {
                return;
            }

            var properties = AppSettingsHelper.GetReadWriteProperties(classType);
            Dictionary<AppSettingKeyAttribute, PropertyInfo> attributesToPropertyMap = new Dictionary<AppSettingKeyAttribute, PropertyInfo>();
            foreach (var prop in properties)
            {
                AppSettingKeyAttribute keyAttrib = AppSettingsHelper.GetAppSettingKey(prop, defaultCategoryName);
                if (keyAttrib != null)
                {
                    attributesToPropertyMap.Add(keyAttrib, prop);
                }
            }
            var attributes = attributesToPropertyMap.Keys;

            DateTime timeNow = DateTime.UtcNow;
            int settingsMigrated = 0;
            foreach (IAppSettingData settingInDb in classSettingsInDb)
            {
                // Encrypted rows are left as they are, so only plain rows can change.
                if (settingInDb.IsEncrypted)
                {
                    continue;
                }

                // Rows of other classes or of keys with no matching property give null and are
                // skipped.
                AppSettingKeyAttribute keyAttribute = GetAppSettingKey(attributes, settingInDb);
                if (keyAttribute == null)
                {
                    continue;
                }

                var key = attributesToPropertyMap[keyAttribute];
                // Re-encodes as an admin save would. Example: a plain DBSettings password "x"
                // becomes encrypted text with IsEncrypted true; a plain DatabaseName with Version
                // null keeps its value but is still saved to get Version 1.0.
                string valueToSave = AppSettingsPersistor.GetValueToSave(new KeyValuePair<string, string>(key.Name, settingInDb.Value), keyAttribute, passphrase, out bool isEncrypted, out string appSettingVersion);
                if (!ShouldSave(settingInDb, valueToSave, isEncrypted, appSettingVersion))
                {
                    continue;
                }

                settingsMigrated += 1;
                settingInDb.Value = valueToSave;
                settingInDb.Version = appSettingVersion;
                settingInDb.IsEncrypted = isEncrypted;
                // Marks the change as made by migration rather than by an admin.
                settingInDb.UpdatedByUser = "Migration";
                settingInDb.LastUpdatedTime = timeNow;
            }
            Log.WriteDebug(logSourceName, $"Number of App Settings found to be migrated in '{classType.FullName}': '{settingsMigrated}'");

            // Called for each class pass even when no row changed.
            repo.SaveChanges();

            if (settingsMigrated > 0)
            {
                Log.WriteDebug(logSourceName, $"Number of App Settings found to be migrated in '{classType.FullName}': '{settingsMigrated}'");
            }
        }

        /// <summary>
        /// First attribute whose category matches the row's Group and whose key matches its Key via
        /// EqualsIgnoreCaseInvarientCulture; null when none does.
        /// </summary>
        private static AppSettingKeyAttribute GetAppSettingKey(IEnumerable<AppSettingKeyAttribute> attributes, IAppSettingData appSetting)
        {
            return attributes.FirstOrDefault(att => att.Category.EqualsIgnoreCaseInvarientCulture(appSetting.Group) && att.Key.EqualsIgnoreCaseInvarientCulture(appSetting.Key));
        }

        /// <summary>
        /// Same rule as AppSettingsPersistor.ShouldSave: a row is written when its value,
        /// encryption flag or version would change.
        /// </summary>
        private static bool ShouldSave(IAppSettingData es, string valueToSave, bool isEncrypted, string appSettingVersion)
        {
            return (es.Value != valueToSave || es.IsEncrypted != isEncrypted || es.Version != appSettingVersion);
        }
    }
}
