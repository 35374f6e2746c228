/*
 * Gathers the settings for an authentication request: target resource, application id and secret,
 * authority endpoint, domain and redirect URL. It also holds the authorization code or refresh
 * token used with the chosen grant type.
 */
namespace SelbeLix.WAP.Billing.Common.Contracts
{
    public class MFAParams
    {
        public string ResourceUrl { get; set; }

        public string AuthenticationApplicationId { get; set; }

        public string ApplicationSecret { get; set; }

        public string AuthenticationAuthorityEndpoint { get; set; }

        public string Domain { get; set; }

        public string RedirectUrl { get; set; }

        public string AuthenticationCode { get; set; }

        public GrantTypeEnum GrantType { get; set; }

        public string PartnerConsentUrl { get; set; }

        public string RefreshToken { get; set; }
    }
}
