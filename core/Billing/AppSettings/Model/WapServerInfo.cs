/*
 * Holds the database server connection details: server name, an integrated security switch, and a
 * user and password. Only the server is mandatory.
 */
using SelbeLix.WAP.Billing.Common.Settings;

namespace SelbeLix.Billing.AppSettings.Model
{
    public class WapServerInfo : BaseSettingsGroupModel
    {
        [AppSettingKey(Category = "Core", Label = "Database Server", IsMandatory = true)]
        public string WapServer { get; set; }

        [AppSettingKey(Category = "Core", Label = "Use Integrated Security")]
        public bool IsIntegratedSecurity { get; set; }

        [AppSettingKey(Category = "Core", Label = "User")]
        public string WapServerUserName { get; set; }

        /// <summary>
        /// Flagged sensitive but not mandatory.
        /// </summary>
        [AppSettingKey(Category = "Core", Label = "Password", IsSensitiveData = true)]
        public string WapServerPassword { get; set; }
    }
}
