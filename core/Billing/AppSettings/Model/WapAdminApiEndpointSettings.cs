/*
 * Holds the connection, credentials and authentication choices for the admin API endpoint, all in
 * category Core. Every property in this group is marked mandatory.
 */
using SelbeLix.WAP.Billing.Common.Settings;

namespace SelbeLix.Billing.AppSettings.Model
{
    public class WapAdminApiEndpointSettings : BaseSettingsGroupModel
    {
        const string WapAdminEndPointUrlHelpText = "<div>like https://wapa01.contoso.com:30004</div>";
        const string AuthTypeList = "ADFS,WINDOWS";
        /// <summary>
        /// Seven logon types whose names match the Win32 LogonUser logon type constants, given to
        /// SelectBoxOptions on WAPAdminImpersonationLogOnType.
        /// </summary>
        const string LogonTypeList = "LOGON32_LOGON_BATCH,LOGON32_LOGON_INTERACTIVE,LOGON32_LOGON_NETWORK,LOGON32_LOGON_NETWORK_CLEARTEXT,LOGON32_LOGON_NEW_CREDENTIALS,LOGON32_LOGON_SERVICE,LOGON32_LOGON_UNLOCK";

        [AppSettingKey(Category = "Core", Label = "Endpoint URL", IsMandatory = true)]
        [AppSettingHelp(WapAdminEndPointUrlHelpText)]
        public string WAPAdminEndpointUrl { get; set; }

        [AppSettingKey(Category = "Core", Label = "User Domain", IsMandatory = true)]
        public string WAPAdminUserDomain { get; set; }

        [AppSettingKey(Category = "Core", Label = "Username", IsMandatory = true)]
        public string WAPAdminUserName { get; set; }

        [AppSettingKey(Category = "Core", IsSensitiveData = true, Label = "Password", IsMandatory = true)]
        public string WAPAdminUserPassword { get; set; }

        [AppSettingKey(Category = "Core", Label = "Authentication Type", IsMandatory = true)]
        [SelectBoxOptions(AuthTypeList)]
        public string WAPAdminAuthType { get; set; }

        /// <summary>
        /// Key is set to WindowsAuthSiteEndPoint, which differs from the property name
        /// AuthSiteEndPoint. This is the only property across these groups with an explicit Key.
        /// </summary>
        [AppSettingKey(Category = "Core", Label = "Admin Auth Site Endpoint", Key="WindowsAuthSiteEndPoint", IsMandatory = true)]
        public string AuthSiteEndPoint { get; set; }

        [AppSettingKey(Category = "Core", Label = "Admin LogOn Type", IsMandatory = true)]
        [SelectBoxOptions(LogonTypeList)]
        public string WAPAdminImpersonationLogOnType { get; set; }
    }
}
