/*
 * Resolves configuration values by category and name, trying the app config file first and an
 * optional injected collection of stored settings last. Typed and required-value helpers sit on
 * top of Get. Each helper calls Get once, then parses the text, falls back to a default or throws
 * ConfigurationErrorsException.
 */
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.Settings;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;

namespace SelbeLix.Billing.WAP.Settings
{
    public class SettingsReader : ISettingsReader
    {
       /// <summary>
       /// Null when built with the parameterless constructor, and then only the config file is
       /// consulted.
       /// </summary>
       protected ICollection<IAppSettingData> AppSettings { get; set; }

        public SettingsReader()
        {

        }

        public SettingsReader(IEnumerable<IAppSettingData> appSettings)
        {
            AppSettings = appSettings.ToList();
        }

        /// <summary>
        /// Lookup order: first the key 'category.settingName'; then the bare name, for category
        /// Core; then, for names ending in ConnectionString or equal to DefaultConnection, the
        /// connectionStrings section under the full name and again with 'ConnectionString' removed
        /// (BillingConnectionString tries Billing). These steps run only on null, but the injected
        /// settings are also tried on an empty value.
        /// </summary>
        public string Get(string category, string settingName)
        {
            string settingValue = ConfigurationManager.AppSettings[category + "." + settingName];

            if (settingValue == null && category.Equals("Core", StringComparison.OrdinalIgnoreCase))
            {
                settingValue = ConfigurationManager.AppSettings[settingName];
            }

            if (settingValue == null)
            {
                if (settingName.EndsWith("ConnectionString") || settingName.Equals("DefaultConnection"))
                {
                        settingValue = ConfigurationManager.ConnectionStrings[settingName]?.ConnectionString;
                        if (settingValue == null)
                        {
                            settingValue = ConfigurationManager.ConnectionStrings[settingName.Replace("ConnectionString", "")]?.ConnectionString;
                        }
                }
            }

            if (string.IsNullOrEmpty(settingValue) && AppSettings != null)
            {
                // Key and group compare case-insensitively, and SingleOrDefault throws if more
                // than one stored setting matches. With no match, the earlier null or empty value
                // is returned.
                var contextAppSetting = AppSettings.SingleOrDefault(a => a.Key.Equals(settingName, StringComparison.OrdinalIgnoreCase) && a.Group.Equals(category, StringComparison.OrdinalIgnoreCase));

                if (contextAppSetting != null)
                {
                    return GetAppSettingValue(contextAppSetting);
                }
            }
            return settingValue;
        }

        private static string GetAppSettingValue(IAppSettingData appSetting)
        {
            if (appSetting == null)
            {
                return null;
            }

            // Encrypted entries go through AppSettingsPersistor for decryption, and plain ones are
            // returned as stored.
            if (appSetting.IsEncrypted)
            {
                return global::SelbeLix.Billing.AppSettings.Utilities.AppSettingsPersistor.GetDecryptedValue(appSetting);
            }

            return appSetting.Value;
        }

        public int GetInt(string category, string settingName, int defaultValue = 0)
        {
            return Get(category, settingName).TryParseInt(defaultValue);
        }

        public bool GetBool(string category, string settingName, bool defaultValue = false)
        {
            return Get(category, settingName).TryParseBool(defaultValue);
        }

        /// <summary>
        /// Rejects null, empty and whitespace-only values, whereas GetNonNullOrEmptySetting below
        /// accepts a value like "  ".
        /// </summary>
        public string GetNonNullOrWhitespaceSetting(string category, string settingName)
        {
            string value = Get(category, settingName);

            if (string.IsNullOrWhiteSpace(value))
            {
                throw new ConfigurationErrorsException("SettingMissingOrEmpty: " + settingName);
            }

            return value;
        }

        public string GetNonNullOrEmptySetting(string category, string settingName)
        {
            string value = Get(category, settingName);

            if (string.IsNullOrEmpty(value))
            {
                throw new ConfigurationErrorsException("SettingMissingOrEmpty: " + settingName);
            }

            return value;
        }

        public Uri GetRequiredUriSetting(string category, string settingName, bool guaranteeTrailingSlash = false)
        {
            string uriSetting = GetNonNullOrWhitespaceSetting(category, settingName);
            if (guaranteeTrailingSlash)
            {
                // Trailing slashes are trimmed before one is added, so values ending in 'api' or
                // 'api//' both end in 'api/'.
                uriSetting = uriSetting.TrimEnd('/') + "/";
            }

            Uri settingUri = null;
            // Only absolute URIs are accepted, and a value that fails to parse throws with the
            // setting name.
            if (!Uri.TryCreate(uriSetting, UriKind.Absolute, out settingUri))
            {
                throw new ConfigurationErrorsException("Setting Not Found:" + settingName);
            }

            return settingUri;
        }

        /// <summary>
        /// Unlike GetInt, a missing or non-numeric value throws instead of falling back, and the
        /// message includes the category and the raw value.
        /// </summary>
        public int GetRequiredIntegerSetting(string category, string settingName)
        {
            string setting = Get(category, settingName);

            if (string.IsNullOrWhiteSpace(setting))
            {
                throw new ConfigurationErrorsException(string.Format("Setting Not Found: {0} Category: {1}", settingName, category));
            }

            int settingInt = 0;

            if (!int.TryParse(setting, out settingInt))
            {
                throw new ConfigurationErrorsException(string.Format("Setting '{0}' couldn't be parsed as int. Category: {1}. Value: '{2}'", settingName, category, setting));
            }

            return settingInt;
        }
    }
}
