/*
 * Extends BillingSettings with the partner service configuration: API and authority endpoints,
 * application identity, user credentials, locale, and the state of an MFA refresh token. The class
 * adds no logic of its own. Its three constructors only forward to BillingSettings, and they pass
 * false for the flag when it is not given.
 */
using SelbeLix.WAP.Common;

namespace SelbeLix.WAP.Billing.Common.Settings
{
    /// <summary>
    /// Partner access settings, all tagged with the "Csp" category. Password and ApplicationSecret
    /// are flagged as sensitive.
    /// </summary>
    public class CspSettings : BillingSettings
    {
        [AppSettingKey(Category = "Csp")]
        public string AuthenticationType { get; set; }

        /// <summary>
        /// AuthenticationType and DefaultAuthenticationType are separate free-form strings, and
        /// nothing here ties one to the other.
        /// </summary>
        [AppSettingKey(Category = "Csp")]
        public string DefaultAuthenticationType { get; set; }

        [AppSettingKey(Category = "Csp")]
        public string PartnerServiceApiEndpoint { get; set; }

        [AppSettingKey(Category = "Csp")]
        public string AuthenticationAuthorityEndpoint { get; set; }

        [AppSettingKey(Category = "Csp")]
        public string AzureActiveDirectoryGraphApiEndpoint { get; set; }

        [AppSettingKey(Category = "Csp")]
        public string AuthenticationApplicationId { get; set; }

        [AppSettingKey(Category = "Csp")]
        public string Domain { get; set; }

        [AppSettingKey(Category = "Csp")]
        public string ResourceUrl { get; set; }

        [AppSettingKey(Category = "Csp")]
        public string RedirectUrl { get; set; }

        [AppSettingKey(Category = "Csp")]
        public string UserName { get; set; }

        [AppSettingKey(Category = "Csp", IsSensitiveData = true)]
        public string Password { get; set; }

        [AppSettingKey(Category = "Csp", IsSensitiveData = true)]
        public string ApplicationSecret { get; set; }

        /// <summary>
        /// Market, Language and Culture are plain strings, and this class enforces no format on
        /// them.
        /// </summary>
        [AppSettingKey(Category = "Csp")]
        public string Market { get; set; }

        [AppSettingKey(Category = "Csp")]
        public string Language { get; set; }

        [AppSettingKey(Category = "Csp")]
        public string Culture { get; set; }

        [AppSettingKey(Category = "Csp")]
        public string CSPMfaRefreshToken { get; set; }

        [AppSettingKey(Category = "Csp")]
        public string CSPMfaRefreshTokenSessionState { get; set; }

        /// <summary>
        /// Both MFA booleans default to false on an object that has not been populated.
        /// </summary>
        [AppSettingKey(Category = "Csp")]
        public bool IsCSPMfaRefreshTokenActive { get; set; }

        [AppSettingKey(Category = "Csp")]
        public bool IsMFAEnabled { get; set; }

        /// <summary>
        /// The expiry is a string rather than a DateTime, so its format is whatever the stored
        /// value holds.
        /// </summary>
        [AppSettingKey(Category = "Csp")]
        public string CSPMfaRefreshTokenExpiryDate { get; set; }

        public CspSettings(ISettingsReader sr) : base(sr, false)
        {
        }

        public CspSettings(ISettingsReader sr, bool isMAS) : base(sr, isMAS)
        {
        }

        public CspSettings()
        {

        }
    }
}
