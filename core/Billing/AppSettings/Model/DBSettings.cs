/*
 * Database connection settings in the "Core" category, none mandatory; the password is sensitive
 * and is encrypted on save when a passphrase exists.
 */
using SelbeLix.WAP.Billing.Common.Settings;

namespace SelbeLix.Billing.AppSettings.Model
{
    public class DBSettings : BaseSettingsGroupModel
    {
        [AppSettingKey(Category = "Core", Label = "Database Server")]
        public string DatabaseServer
        {
            get; set;
        }

        [AppSettingKey(Category = "Core", Label = "Database Name")]
        public string DatabaseName
        {
            get; set;
        }

        [AppSettingKey(Category = "Core", Label = "Use Integrated Security")]
        public bool DatabaseUseIntegratedSecurity
        {
            get; set;
        }

        [AppSettingKey(Category = "Core", Label = "User")]
        public string DatabaseUser
        {
            get; set;
        }

        [AppSettingKey(Category = "Core", Label = "Password", IsSensitiveData = true)]
        public string DatabasePassword
        {
            get; set;
        }

        /// <summary>
        /// These three status properties carry no AppSettingKey, so GetAppSettingKey gives them
        /// category "DBSettings" and the property name as key if they reach the persistor.
        /// </summary>
        public bool DoesDBRequireUpgrade
        {
            get; set;
        }

        public bool IsDBConfigurationSuccess
        {
            get; set;
        }

        public string DBErrorMessage
        {
            get; set;
        }
    }
}
