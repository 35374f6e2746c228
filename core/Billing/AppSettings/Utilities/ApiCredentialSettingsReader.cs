using SelbeLix.Billing.Services.Trisul;

namespace SelbeLix.Billing.AppSettings.Utilities
{
    /// <summary>
    /// The settings of one organisation's API key, as kept in the Hybr settings store.
    /// </summary>
    public class ApiSettingData
    {
        public string DbConnectionString { get; set; }
    }

    /// <summary>
    /// Reads an organisation's API settings by its API key from the Hybr settings store.
    /// </summary>
    public static class ApiCredentialSettingsReader
    {
        /// <summary>
        /// Null when the store is not configured or holds no row for the key.
        /// </summary>
        public static ApiSettingData GetApiSettingsFromHybrStore(string apiKey)
        {
            var setting = OrgApiSettingsManager.Get(apiKey);
            return setting == null ? null : new ApiSettingData { DbConnectionString = setting.DbConnectionString };
        }
    }
}
