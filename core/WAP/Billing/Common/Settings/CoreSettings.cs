/*
 * Declares the "Core" settings group as string properties marked [AppSettingKey]. The base class
 * receives the settings reader, and the same attributes drive the field kinds that
 * SettingsDynamicUIDefinitionCreator builds.
 */
namespace SelbeLix.WAP.Billing.Common.Settings
{
    /// <summary>
    /// Core settings (group "Core"): log level, the billing API and the WAP admin endpoint and
    /// database. Values stay text; callers parse them.
    /// </summary>
    public class CoreSettings : BillingSettings
    {
        [AppSettingKey(Category = GroupConstants.Core)]
        public string LogLevel { get; set; }

        [AppSettingKey(Category = GroupConstants.Core)]
        public string BillingApiUrl { get; set; }

        [AppSettingKey(Category = GroupConstants.Core)]
        public string BillingApiUserName { get; set; }

        /// <summary>
        /// IsSensitiveData makes SettingsDynamicUIDefinitionCreator render this as a password text
        /// field. The same applies to the other sensitive properties here.
        /// </summary>
        [AppSettingKey(Category = GroupConstants.Core, IsSensitiveData = true)]
        public string BillingApiPassword { get; set; }

        /// <summary>
        /// Although the name reads as a flag, this is a string, so it appears as a text box unless
        /// its attribute sets the Checkbox type. Any code that acts on it must parse the text.
        /// </summary>
        [AppSettingKey(Category = GroupConstants.Core)]
        public string IsSkipSSLCertificateValidation { get; set; }

        [AppSettingKey(Category = GroupConstants.Core)]
        public string WAPAdminEndpointUrl { get; set; }

        [AppSettingKey(Category = GroupConstants.Core)]
        public string WAPAdminUserDomain { get; set; }

        [AppSettingKey(Category = GroupConstants.Core)]
        public string WAPAdminUserName { get; set; }

        [AppSettingKey(Category = GroupConstants.Core, IsSensitiveData = true)]
        public string WAPAdminUserPassword { get; set; }

        [AppSettingKey(Category = GroupConstants.Core)]
        public string WAPAdminAuthType { get; set; }

        [AppSettingKey(Category = GroupConstants.Core)]
        public string WAPAdminImpersonationLogOnType { get; set; }

        [AppSettingKey(Category = GroupConstants.Core)]
        public string WindowsAuthSiteEndPoint { get; set; }

        [AppSettingKey(Category = GroupConstants.Core)]
        public string WapServer { get; set; }

        [AppSettingKey(Category = GroupConstants.Core)]
        public string IsIntegratedSecurity { get; set; }

        [AppSettingKey(Category = GroupConstants.Core)]
        public string WapServerUserName { get; set; }

        [AppSettingKey(Category = GroupConstants.Core, IsSensitiveData = true)]
        public string WapServerPassword { get; set; }

        /// <summary>
        /// The second base argument is false. NotificationsSettings names that parameter isMAS, so
        /// this group is always built with it off.
        /// </summary>
        public CoreSettings(ISettingsReader sr) : base(sr, false)
        {
        }
    }
}
