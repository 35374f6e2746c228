namespace SelbeLix.WAP.Billing.Common.Settings
{
    /// <summary>
    /// The partner's consent answer handed back to the admin CSP settings: the authorization code
    /// and the session state the consent was started with.
    /// </summary>
    public class CspAdminConsentResponseIn
    {
        public string AuthCode { get; set; }
        public string State { get; set; }
    }
}
