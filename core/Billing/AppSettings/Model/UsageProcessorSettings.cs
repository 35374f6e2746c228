/*
 * Holds the endpoint address and credentials used to reach the usage service, under category
 * UsageProcessor, with HTML help text for each field.
 */
using SelbeLix.WAP.Billing.Common.Settings;

namespace SelbeLix.Billing.AppSettings.Model
{
    public class UsageProcessorSettings : BaseSettingsGroupModel
    {
        const string EndpointUrlHelpText = "<div>like https://wapa01.contoso.com:30022/usage </div>";
        const string EndpointNameHelpText = "<div>like UsageClient</div>";
        /// <summary>
        /// A verbatim string, so the doubled quotes become single quote characters in the style
        /// attributes, and its line breaks and indentation stay inside the HTML. The bracketed
        /// values are placeholders to be replaced.
        /// </summary>
        const string EndpointPasswordHelpText = @"
                <div>To get the Azure Pack usage endpoint user name via Windows Azure Pack Configuration PowerShell Command:</div>
                <p style=""font-style: italic"">Get-MgmtSvcSetting -Namespace UsageService -Name Username</p>
               <div>If the usage endpoint password is not known or this is the first time setting up a usage and billing solution,<br>use following commands to setup both usage endpoint user name and password:</div>
                <p style=""font-style: italic"">Set-MgmtSvcSetting -Namespace UsageService -Name Username -Value [yourUserName]</p>
                <p style=""font-style: italic"">Set-MgmtSvcSetting -Namespace UsageService -Name Password –Value [password] –Encode</p>";

        [AppSettingKey(Category = "UsageProcessor", Label = "Endpoint URL")]
        [AppSettingHelp(EndpointUrlHelpText)]
        public string EndpointBaseAddress { get; set; }

        [AppSettingKey(Category = "UsageProcessor", Label = "Username")]
        [AppSettingHelp(EndpointNameHelpText)]
        public string EndpointUsername { get; set; }

        /// <summary>
        /// Only the password is mandatory and flagged sensitive; the URL and username may be left
        /// empty.
        /// </summary>
        [AppSettingKey(Category = "UsageProcessor", IsSensitiveData = true, Label = "Password", IsMandatory = true)]
        [AppSettingHelp(EndpointPasswordHelpText)]
        public string EndpointPassword { get; set; }
    }
}
