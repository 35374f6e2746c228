/*
 * Captures a domain name, user name and password under the Core category. Unlike most settings
 * classes here, each property carries a display label and is marked mandatory, and the password is
 * flagged sensitive. The class also implements ISettingsGroupModel.
 */
using SelbeLix.Billing.AppSettings;
using SelbeLix.WAP.Common;

namespace SelbeLix.WAP.Billing.Common.Settings
{
    public class DomainUserSettings : BillingSettings, ISettingsGroupModel
    {
        [AppSettingKey(Category = "Core", Label = "Domain Name", IsMandatory = true)]
        public string DomainName { get; set; }

        [AppSettingKey(Category = "Core", Label = "Domain Username", IsMandatory = true)]
        public string DomainUserName { get; set; }

        [AppSettingKey(Category = "Core", Label = "Password", IsSensitiveData = true, IsMandatory = true)]
        public string DomainUserPassword { get; set; }

        public DomainUserSettings(ISettingsReader sr) : base(sr, false)
        {
        }

        public DomainUserSettings(ISettingsReader sr, bool isMAS) : base(sr, isMAS)
        {
        }

        public DomainUserSettings()
        {

        }
    }
}
