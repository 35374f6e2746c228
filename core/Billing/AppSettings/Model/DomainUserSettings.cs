/*
 * Domain account credentials in the "Core" category; all three are mandatory, so empty values
 * throw on save, and the password is encrypted when a passphrase is set.
 */
using SelbeLix.WAP.Billing.Common.Settings;

namespace SelbeLix.Billing.AppSettings.Model
{
    internal class DomainUserSettings : BaseSettingsGroupModel
    {
        [AppSettingKey(Category = "Core", Label = "Domain Name", IsMandatory = true)]
        public string DomainName
        {
            get; set;
        }

        [AppSettingKey(Category = "Core", Label = "Domain Username", IsMandatory = true)]
        public string DomainUserName
        {
            get; set;
        }

        [AppSettingKey(Category = "Core", Label = "Password", IsSensitiveData = true, IsMandatory = true)]
        public string DomainUserPassword
        {
            get; set;
        }
    }
}
