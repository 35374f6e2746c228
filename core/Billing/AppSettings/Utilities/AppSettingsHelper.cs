/*
 * Shared helpers for AppSettingsPersistor and AppSettingsMigrator: group stored settings by name,
 * resolve each property's category and key with fallbacks, look a setting up, list settable
 * properties, and read the encryption passphrase from configuration.
 */
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.Settings;
using SelbeLix.WAP.Common;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Reflection;

namespace SelbeLix.Billing.AppSettings.Utilities
{
    internal static class AppSettingsHelper
    {
        /// <summary>
        /// The only known format version; every save stamps it, and decryption accepts no other.
        /// </summary>
        public const string AppSettingsVersion_1_0 = "1.0";
        public const string CurrentAppSettingsVersion = AppSettingsVersion_1_0;

        /// <summary>
        /// Keeps input order within each group; group names are compared case-sensitively by the
        /// default dictionary comparer, so "Core" and "core" form two groups.
        /// </summary>
        public static AppSettingsGrouped ConstructGroupedAppSettings(List<IAppSettingData> appSettingsInDb)
        {
            AppSettingsGrouped appSettingsGrouped = new AppSettingsGrouped();

            foreach (IAppSettingData appSetting in appSettingsInDb)
            {
                if (!appSettingsGrouped.ContainsKey(appSetting.Group))
                {
                    appSettingsGrouped.Add(appSetting.Group, new List<IAppSettingData>());
                }
                appSettingsGrouped[appSetting.Group].Add(appSetting);
            }

            return appSettingsGrouped;
        }

        /// <summary>
        /// Always returns a new attribute: the category falls back to defaultCategory and the key
        /// to the property name when the attribute omits them or is absent. Example:
        /// DBSettings.DoesDBRequireUpgrade has none, giving category "DBSettings", key
        /// "DoesDBRequireUpgrade", empty label, neither sensitive nor mandatory.
        /// </summary>
        public static AppSettingKeyAttribute GetAppSettingKey(PropertyInfo property, string defaultCategory)
        {
            string category = defaultCategory;
            string key = property.Name;
            object attribute = property.GetCustomAttributes(typeof(AppSettingKeyAttribute), true).FirstOrDefault();

            bool isSensitiveData = false;
            bool isMandatory = false;
            string label = string.Empty;

            if (attribute != null)
            {
                AppSettingKeyAttribute keyAttribute = (AppSettingKeyAttribute)attribute;
                if (!string.IsNullOrEmpty(keyAttribute.Category))
                {
                    category = keyAttribute.Category;
                }
                if (!string.IsNullOrEmpty(keyAttribute.Key))
                {
                    key = keyAttribute.Key;
                }
                isSensitiveData = keyAttribute.IsSensitiveData;
                isMandatory = keyAttribute.IsMandatory;
                label = keyAttribute.Label;
            }

            return new AppSettingKeyAttribute(category, key, label, isSensitiveData, isMandatory);
        }

        /// <summary>
        /// Null when the group is missing or no key matches; both lookups are exact, case-sensitive
        /// matches.
        /// </summary>
        public static IAppSettingData GetAppSetting(AppSettingsGrouped appSettingsGrouped, string category, string key)
        {
            if (!appSettingsGrouped.ContainsKey(category))
            {
                return null;
            }

            var categoryAppSettings = appSettingsGrouped[category];

            return categoryAppSettings.FirstOrDefault(x => x.Key == key);
        }

        /// <summary>
        /// Only get-and-set properties count, which leaves out the read-only SettingsGroupName
        /// inherited from the base model.
        /// </summary>
        public static List<PropertyInfo> GetReadWriteProperties(Type type)
        {
            var publicInstanceProperties = type.GetProperties(BindingFlags.Instance | BindingFlags.Public);
            List<PropertyInfo> readWriteProperties = publicInstanceProperties.Where(p => p.CanRead && p.CanWrite).ToList();
            return readWriteProperties;
        }

        /// <summary>
        /// Null when SettingsPassphrase is absent: saving then stores values unencrypted, migration
        /// is skipped, and reading an encrypted value throws.
        /// </summary>
        internal static string GetPassphrase()
        {
            return ConfigurationManager.AppSettings["SettingsPassphrase"];
        }
    }
}
