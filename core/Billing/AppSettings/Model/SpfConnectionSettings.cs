/*
 * Holds the base URL and credentials for connecting to the SPF server, under category SpfServer.
 */
using SelbeLix.WAP.Billing.Common.Settings;

namespace SelbeLix.Billing.AppSettings.Model
{
    /// <summary>
    /// Declared without an access modifier, so it is internal to its assembly, unlike the public
    /// groups beside it.
    /// </summary>
    class SpfConnectionSettings : BaseSettingsGroupModel
    {
        const string SpfServerUrlHelpText = "<div>like https://spf.contoso.com:8090/SC2012R2 </div>";
        const string SpfServerDomainNameHelpText = "<div>like ourdomain</div>";
        const string SpfServerUserNameHelpText = "<div>like administrator</div>";

        [AppSettingKey(Category="SpfServer", Label="SPF Server URL")]
        [AppSettingHelp(SpfServerUrlHelpText)]
        public string SpfBaseUrl { get; set; }

        [AppSettingKey(Category = "SpfServer", Label = "Domain")]
        [AppSettingHelp(SpfServerDomainNameHelpText)]
        public string Domain { get; set; }

        [AppSettingKey(Category = "SpfServer", Label = "User Name")]
        [AppSettingHelp(SpfServerUserNameHelpText)]
        public string UserName { get; set; }

        /// <summary>
        /// Password is the only mandatory field and is flagged sensitive, while URL, domain and
        /// user name are optional. Domain and user name are kept as separate values rather than as
        /// one qualified name.
        /// </summary>
        [AppSettingKey(Category = "SpfServer", IsSensitiveData = true, Label = "Password", IsMandatory = true)]
        public string Password { get; set; }
    }
}
