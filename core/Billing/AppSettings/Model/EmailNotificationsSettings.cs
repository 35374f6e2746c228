/*
 * SMTP and notification settings in the "Notifications" category; the help constants are HTML hint
 * snippets, and only the admin email list and tenant portal URL are mandatory.
 */
using SelbeLix.WAP.Billing.Common.Settings;

namespace SelbeLix.Billing.AppSettings.Model
{
    public class EmailNotificationsSettings : BaseSettingsGroupModel
    {
        const string SMTPHostHelpText = "<div>like smtp.googlemail.com</div>";
        const string SMTPPortHelpText = "<div>like 587</div>";
        const string SMTPUserHelpText = "<div>like notifier@mail.example</div>";
        const string TenantPortalUrlHelpText = "<div>Azure Pack Tenant Portal URL. Used in email templates</div>";

        [AppSettingKey(Category = "Notifications", Label = "SMTP Host")]
        [AppSettingHelp(SMTPHostHelpText)]
        public string SMTPHost
        {
            get; set;
        }

        /// <summary>
        /// An int rather than a string, so its default is 0 when unset.
        /// </summary>
        [AppSettingKey(Category = "Notifications", Label = "SMTP Port")]
        [AppSettingHelp(SMTPPortHelpText)]
        public int SMTPPort
        {
            get; set;
        }

        [AppSettingKey(Category = "Notifications", Label = "Should authenticate with SMTP server?")]
        public bool SMTPIsAuthenticate
        {
            get; set;
        }

        [AppSettingKey(Category = "Notifications", Label = "SMTP User")]
        [AppSettingHelp(SMTPUserHelpText)]
        public string SMTPUser
        {
            get; set;
        }

        /// <summary>
        /// Sensitive yet optional: an empty password passes the mandatory check and, being empty,
        /// is stored unencrypted by GetValueToSave.
        /// </summary>
        [AppSettingKey(Category = "Notifications", IsSensitiveData = true, Label = "SMTP Password", IsMandatory = false)]
        public string SMTPPassword
        {
            get; set;
        }

        /// <summary>
        /// Stored as one string; an empty value makes CheckAndSave throw "'Admin Email Ids (Comma
        /// separated)' field is empty.".
        /// </summary>
        [AppSettingKey(Category = "Notifications", Label = "Admin Email Ids (Comma separated)", IsMandatory = true)]
        public string AdminEmailIds
        {
            get; set;
        }

        [AppSettingKey(Category = "Notifications", Label = "Use SSL to talk to SMTP server?")]
        public bool SMTPIsSSL
        {
            get; set;
        }

        [AppSettingKey(Category = "Notifications", Label = "Tenant Portal URL", IsMandatory = true)]
        [AppSettingHelp(TenantPortalUrlHelpText)]
        public string TenantPortalUrl
        {
            get; set;
        }
    }
}
