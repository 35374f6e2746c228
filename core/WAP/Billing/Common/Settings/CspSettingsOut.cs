/*
 * Flat output shape for CSP settings: the authentication type and its default, the service and
 * directory endpoints, application and user credentials, redirect and resource URLs, market,
 * language and culture, plus MFA refresh-token state.
 */
namespace SelbeLix.WAP.Billing.Common.Settings
{
    public class CspSettingsOut
    {
        public string AuthenticationType { get; set; }
        public string DefaultAuthenticationType { get; set; }
        public string PartnerServiceApiEndpoint { get; set; }
        public string AuthenticationAuthorityEndpoint { get; set; }
        public string AzureActiveDirectoryGraphApiEndpoint { get; set; }
        public string AuthenticationApplicationId { get; set; }
        public string Domain { get; set; }
        public string ResourceUrl { get; set; }
        public string RedirectUrl { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string ApplicationSecret { get; set; }
        public string Market { get; set; }
        public string Language { get; set; }
        public string Culture { get; set; }

        /// <summary>
        /// The MFA token fields hold session state and expiry date as strings, alongside two flags
        /// for whether the token is active and whether MFA is enabled.
        /// </summary>
        public string CSPMfaRefreshTokenSessionState { get; set; }
        public bool IsCSPMfaRefreshTokenActive { get; set; }
        public bool IsMFAEnabled { get; set; }
        public string CSPMfaRefreshTokenExpiryDate { get; set; }
    }
}
