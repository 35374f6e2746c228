/*
 * Writes settings to the repository and reads them back. SaveAppSettings flattens a settings
 * object into property-name/value pairs, groups the stored rows by group name, then for each
 * non-null value resolves its category and key, checks mandatory fields, encodes the value, and
 * updates the matching row or adds a new one only when something differs; SaveChanges runs once at
 * the end if anything changed. AddOrUpdateAppSeting writes a single setting directly, and
 * GetDecryptedValue undoes the encoding on read.
 */
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Billing.Common.Settings;
using SelbeLix.WAP.Common;
using Microsoft.WindowsAzure.Server.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using static SelbeLix.Billing.AppSettings.Utilities.AppSettingsHelper;

namespace SelbeLix.Billing.AppSettings.Utilities
{
    internal class AppSettingsPersistor
    {
        public static T SaveAppSettings<T>(T settings, ISelbeLixBillingRepository repo)
        {
            Type type = typeof(T);
            string defaultCategoryName = typeof(T).Name;
            // Keys must be property names of T, since each is looked up with GetProperty to find
            // its attribute.
            IEnumerable<KeyValuePair<string, string>> appSettingDictionary = ObjectParser.GetPropertiesAsDict(settings);

            var appSettingsInDb = repo.GetAppSettings().ToList();
            AppSettingsGrouped appSettingsInDbGrouped = AppSettingsHelper.ConstructGroupedAppSettings(appSettingsInDb);

            DateTime timeNow = DateTime.UtcNow;
            string passphrase = AppSettingsHelper.GetPassphrase();
            bool saveRequired = false;

            foreach (var setting in appSettingDictionary)
            {
                // A null value is skipped outright, so it neither clears the stored row nor meets
                // the mandatory check; an empty string is saved and is checked.
                if (setting.Value != null)
                {
                    var attrib = AppSettingsHelper.GetAppSettingKey(type.GetProperty(setting.Key), defaultCategoryName);

                    bool savedSomething = CheckAndSave(attrib, setting, appSettingsInDbGrouped, passphrase, timeNow, repo);
                    // Stays true once any setting changed, so SaveChanges runs only if a row was
                    // updated or added.
                    saveRequired |= savedSomething;
                }
            }

            if (saveRequired)
            {
                repo.SaveChanges();
            }

            // Returns the same instance it was given, unmodified.
            return settings;
        }

        private static bool CheckAndSave(AppSettingKeyAttribute key, KeyValuePair<string, string> setting, AppSettingsGrouped appSettingsInDbGrouped, string passphrase, DateTime timeNow, ISelbeLixBillingRepository repo)
        {
            IAppSettingData matchingAppSettingInDb = AppSettingsHelper.GetAppSetting(appSettingsInDbGrouped, key.Category, key.Key);
            // Encoding runs before the mandatory check; a throw there leaves earlier settings
            // changed on their row objects or added to the repository, but SaveChanges in
            // SaveAppSettings is not reached.
            string valueToSave = GetValueToSave(setting, key, passphrase, out bool isEncrypted, out string appSettingVersion);

            // Example: an empty Domain in CspAdminSettings throws "'Domain' field is empty.".
            if (key.IsMandatory && setting.Value.IsNullOrEmpty())
            {
                throw new SelbeLixOpError($"'{key.Label}' field is empty.");
            }

            if (matchingAppSettingInDb != null)
            {
                // Same value, encryption flag and version means nothing to write, and false keeps
                // this setting from forcing a save.
                if (!ShouldSave(matchingAppSettingInDb, valueToSave, isEncrypted, appSettingVersion))
                {
                    return false;
                }

                matchingAppSettingInDb.Value = valueToSave;
                matchingAppSettingInDb.Version = appSettingVersion;
                matchingAppSettingInDb.IsEncrypted = isEncrypted;
                matchingAppSettingInDb.UpdatedByUser = "Admin";
                matchingAppSettingInDb.LastUpdatedTime = timeNow;
            }
            else
            {
                // No stored row for this group and key yet, so a new one is added with the
                // resolved category as its group.
                AppSettingInfo newAppSetting = new AppSettingInfo
                {
                    Key = key.Key,
                    Value = valueToSave,
                    Group = key.Category,
                    Version = appSettingVersion,
                    UpdatedByUser = "Admin",
                    LastUpdatedTime = timeNow
                };
                newAppSetting.IsEncrypted = isEncrypted;

                repo.AddAppSetting(newAppSetting);
            }

            return true;
        }

        /// <summary>
        /// True when any of value, encryption flag or version differs; a plain row with Version
        /// null and an equal value still counts as changed.
        /// </summary>
        public static bool ShouldSave(IAppSettingData es, string valueToSave, bool isEncrypted, string appSettingVersion)
        {
            return (es.Value != valueToSave || es.IsEncrypted != isEncrypted || es.Version != appSettingVersion);
        }

        /// <summary>
        /// Encrypts only when the value is non-empty, a passphrase is configured and the field is
        /// sensitive; the version is always 1.0. Example: Password "p" gives encrypted text and
        /// isEncrypted true, while DatabaseName "Billing" comes back as "Billing" with isEncrypted
        /// false.
        /// </summary>
        public static string GetValueToSave(KeyValuePair<string, string> newSetting, AppSettingKeyAttribute keyAttribute, string passphrase, out bool isEncrypted, out string appSettingVersion)
        {
            string valueToSave;

            string settingValue = newSetting.Value;
            if (!string.IsNullOrEmpty(settingValue) && passphrase != null && keyAttribute.IsSensitiveData)
            {
                valueToSave = GetEncryptedSettingValue(settingValue, passphrase, AppSettingsHelper.AppSettingsVersion_1_0, out isEncrypted);
            }
            else
            {
                valueToSave = settingValue;
                isEncrypted = false;
            }

            appSettingVersion = AppSettingsHelper.AppSettingsVersion_1_0;

            return valueToSave;
        }

        // To be used from senarios other than Admin UI
        public static void AddOrUpdateAppSeting(ISelbeLixBillingRepository repo,
            AppSettingInfo appSettingInfo, bool isEncrypted = false)
        {
            // Unlike the admin path, encryption follows the isEncrypted argument instead of
            // attributes, the row is marked as changed by "Provisioning", and SaveChanges is
            // called right away.
            DateTime timeNow = DateTime.UtcNow;
            string passphrase = AppSettingsHelper.GetPassphrase();

            string value = appSettingInfo.Value;
            if (isEncrypted)
            {
                value = SecurityHelper.SymmetricEncrypt(appSettingInfo.Value, passphrase);
            }

            AppSettingInfo newAppSetting = new AppSettingInfo
            {
                Key = appSettingInfo.Key,
                Value = value,
                Group = appSettingInfo.Group,
                Version = AppSettingsHelper.AppSettingsVersion_1_0,
                UpdatedByUser = "Provisioning",
                LastUpdatedTime = timeNow
            };
            newAppSetting.IsEncrypted = isEncrypted;

            repo.AddOrUpdateAppSetting(newAppSetting);
            repo.SaveChanges();
        }

        /// <summary>
        /// Version 1.0 encrypts; any other non-null version throws, and a null version returns the
        /// value as is with isEncrypted false. GetValueToSave always passes 1.0.
        /// </summary>
        private static string GetEncryptedSettingValue(string settingValue, string passphrase, string appSettingsVersion, out bool isEncrypted)
        {
            switch (appSettingsVersion)
            {
                case AppSettingsHelper.AppSettingsVersion_1_0:
                    isEncrypted = true;
                    return SecurityHelper.SymmetricEncrypt(settingValue, passphrase);
            }

            if (appSettingsVersion != null)
            {
                throw new ApplicationException(string.Format("Unknown AppSetting Version: {0}\nPlease contact SelbeLix Support", appSettingsVersion));
            }

            isEncrypted = false;
            return settingValue;
        }

        /// <summary>
        /// A null row gives null and a plain row its stored value; an encrypted row needs the
        /// passphrase and version 1.0, otherwise an ApplicationException is thrown.
        /// </summary>
        internal static string GetDecryptedValue(IAppSettingData appSetting)
        {
            if (appSetting == null)
            {
                return null;
            }

            if (!appSetting.IsEncrypted)
            {
                return appSetting.Value;
            }

            var passphrase = AppSettingsHelper.GetPassphrase();
            if (passphrase == null)
            {
                throw new ApplicationException("Passphrase setting not found.");
            }

            switch (appSetting.Version)
            {
                case AppSettingsHelper.AppSettingsVersion_1_0:
                    return SecurityHelper.SymmetricDecrypt(appSetting.Value, passphrase);
            }

            throw new ApplicationException("Not aware of AppSetting version: " + appSetting.Version);
        }
    }
}
