/*
 * Connection settings for the partner service API, all in the "Csp" category and all mandatory, so
 * AppSettingsPersistor.CheckAndSave rejects an empty value for any of them with the field's label.
 * The help constants are HTML snippets handed to AppSettingHelp as example values. Only Password
 * is marked sensitive, so it alone is encrypted on save when a passphrase is configured.
 */
using SelbeLix.WAP.Billing.Common.Settings;
using System;

namespace SelbeLix.Billing.AppSettings.Model
{
    public class CspAdminSettings : BaseSettingsGroupModel
    {
        /// <summary>
        /// These are const fields because attribute arguments must be compile-time constants.
        /// </summary>
        const string PartnerServiceApiEndpointHelpText = "<div>like https://api.partnercenter.microsoft.com</div>";
        const string AuthenticationAuthorityEndpointHelpText = "<div>like https://login.windows.net</div>";
        const string AzureActiveDirectoryGraphApiEndpointHelpText = "<div>like https://graph.windows.net</div>";
        const string RedirectUrlHelpText = "<div>like http://localhost</div>";
        const string MarketHelpText = "<div>Provide the same Market used to create CSP account (like 'US')</div>";
        const string LanguageHelpText = "<div>like 'En'</div>";
        const string CultureHelpText = "<div>like 'en-US'</div>";
        /// <summary>
        /// Options for the AuthenticationType select box, holding the single value "USER".
        /// </summary>
        const string AuthTypeList = "USER";

        [AppSettingKey(Category = "Csp", Label = "Partner Service Api Endpoint", IsMandatory = true)]
        [AppSettingHelp(PartnerServiceApiEndpointHelpText)]
        public string PartnerServiceApiEndpoint
        {
            get; set;
        }

        [AppSettingKey(Category = "Csp", Label = "Authentication Type ", IsMandatory = true)]
        [SelectBoxOptions(AuthTypeList)]
        public string AuthenticationType
        {
            get; set;
        }

        [AppSettingKey(Category = "Csp", Label = "Authentication Authority Endpoint", IsMandatory = true)]
        [AppSettingHelp(AuthenticationAuthorityEndpointHelpText)]
        public string AuthenticationAuthorityEndpoint
        {
            get; set;
        }

        [AppSettingKey(Category = "Csp", Label = "Authentication Application Id", IsMandatory = true)]
        public string AuthenticationApplicationId
        {
            get; set;
        }

        [AppSettingKey(Category = "Csp", Label = "Domain", IsMandatory = true)]
        public string Domain
        {
            get; set;
        }

        [AppSettingKey(Category = "Csp", Label = "User Name", IsMandatory = true)]
        public string UserName
        {
            get; set;
        }

        /// <summary>
        /// IsSensitiveData makes GetValueToSave encrypt a non-empty value with the configured
        /// passphrase; GetDecryptedValue reverses it on read.
        /// </summary>
        [AppSettingKey(Category = "Csp", IsSensitiveData = true, Label = "Password", IsMandatory = true)]
        public string Password
        {
            get; set;
        }

        /// <summary>
        /// Shares the Partner Service Api Endpoint help text rather than having its own.
        /// </summary>
        [AppSettingKey(Category = "Csp", Label = "Resource Url", IsMandatory = true)]
        [AppSettingHelp(PartnerServiceApiEndpointHelpText)]
        public string ResourceUrl
        {
            get; set;
        }

        [AppSettingKey(Category = "Csp", Label = "Redirect Url", IsMandatory = true)]
        [AppSettingHelp(RedirectUrlHelpText)]
        public string RedirectUrl
        {
            get; set;
        }

        /// <summary>
        /// Mandatory like the other Csp fields: an empty string throws on save, while a null value
        /// is skipped without the check.
        /// </summary>
        [AppSettingKey(Category = "Csp", Label = "Market", IsMandatory = true)]
        [AppSettingHelp(MarketHelpText)]
        public string Market
        {
            get; set;
        }

        [AppSettingKey(Category = "Csp", Label = "Language", IsMandatory = true)]
        [AppSettingHelp(LanguageHelpText)]
        public string Language
        {
            get; set;
        }

        [AppSettingKey(Category = "Csp", Label = "Culture", IsMandatory = true)]
        [AppSettingHelp(CultureHelpText)]
        public string Culture
        {
            get; set;
        }
    }
}
