/*
 * Declares the "Notifications" settings group as [AppSettingKey] string properties. Unlike the
 * other groups, it can be built with or without the isMAS flag, and also without a reader at all.
 */
namespace SelbeLix.WAP.Billing.Common.Settings
{
    /// <summary>
    /// SMTP and addressing settings of the e-mail notifications (group "Notifications"). Values
    /// stay text, as the operation templates take them.
    /// </summary>
    public class NotificationsSettings : BillingSettings
    {
        [AppSettingKey(Category = GroupConstants.Notifications)]
        public string SMTPHost { get; set; }

        /// <summary>
        /// The port is text, for example "587", so it becomes a plain text field in the generated
        /// UI rather than a number field.
        /// </summary>
        [AppSettingKey(Category = GroupConstants.Notifications)]
        public string SMTPPort { get; set; }

        [AppSettingKey(Category = GroupConstants.Notifications)]
        public string SMTPUser { get; set; }

        [AppSettingKey(Category = GroupConstants.Notifications, IsSensitiveData = true)]
        public string SMTPPassword { get; set; }

        [AppSettingKey(Category = GroupConstants.Notifications)]
        public string SMTPIsSSL { get; set; }

        [AppSettingKey(Category = GroupConstants.Notifications)]
        public string AdminEmailIds { get; set; }

        [AppSettingKey(Category = GroupConstants.Notifications)]
        public string TenantPortalUrl { get; set; }

        public NotificationsSettings(ISettingsReader sr) : base(sr, false)
        {
        }

        /// <summary>
        /// isMAS is passed to the base unchanged. The one-argument constructor is this constructor
        /// with false.
        /// </summary>
        public NotificationsSettings(ISettingsReader sr, bool isMAS) : base(sr, isMAS)
        {
        }

        /// <summary>
        /// Builds the object without a settings reader, so the properties hold only what is later
        /// assigned through their setters.
        /// </summary>
        public NotificationsSettings()
        {
        }
    }
}
