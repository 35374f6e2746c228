/*
 * Builds an authentication context for the tenant under the authority URL, and loads a client
 * certificate by thumbprint from the LocalMachine My store. It then hands out access tokens for a
 * single resource URL. Initialize must run before GetToken. GetToken reuses the cached result
 * until it expires and only then asks for a new token.
 */
using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Microsoft.IdentityModel.Clients.ActiveDirectory;

namespace SelbeLix.WAP.Billing.UsageAggregator.Processors.AzureStack
{
    /// <summary>
    /// Gets an Azure Stack access token for an application that signs in with a certificate from
    /// the local machine's personal store. AD FS authorities are not validated.
    /// </summary>
    public class AzureStackConnection
    {
        private AuthenticationContext _authenticationContext;
        private ClientAssertionCertificate _certificate;
        private string _resourceUrl;
        private AuthenticationResult _authResult;

        public bool Initialize(string tenantId, string applicationId, string authorityUrl,
            string certificateThumbprint, string resourceUrl, bool isAdfs)
        {
            // Resolving the tenant as a relative URI replaces the last path segment of the
            // authority unless that segment ends in a slash. An authority ending in /adfs/ keeps
            // that segment, while one ending in /adfs loses it.
            var authorityTenant = new Uri(new Uri(authorityUrl), tenantId);
            // The second argument turns authority validation off when isAdfs is true.
            _authenticationContext = new AuthenticationContext(authorityTenant.ToString(), !isAdfs);
            _certificate = new ClientAssertionCertificate(applicationId, GetCertificate(certificateThumbprint));
            _resourceUrl = resourceUrl;
            // Always returns true. Failures, such as a missing certificate, surface as exceptions
            // instead.
            return true;
        }

        public string GetToken()
        {
            if (_authenticationContext == null)
            {
                throw new InvalidOperationException("Azure Stack Connection Settings not initialized");
            }

            // DateTimeOffset compares instants, so the local offset of Now does not affect the
            // expiry check.
            if (_authResult == null || _authResult.ExpiresOn <= DateTimeOffset.Now)
            {
                // Blocking on Result wraps any sign-in failure in an AggregateException.
                _authResult = _authenticationContext.AcquireTokenAsync(_resourceUrl, _certificate).Result;
            }

            return _authResult.AccessToken;
        }

        private static X509Certificate2 GetCertificate(string thumbprint)
        {
            var store = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadOnly);
            try
            {
                // validOnly is false, so the search also returns expired or untrusted
                // certificates. When several match, the first one is used.
                var certificate = store.Certificates.Find(X509FindType.FindByThumbprint, thumbprint, false).OfType<X509Certificate2>().FirstOrDefault();
                return certificate ?? throw new InvalidOperationException("Certificate not found: " + thumbprint);
            }
            finally
            {
                // The store is closed in every case, including when the certificate is not found.
                store.Close();
            }
        }
    }
}
