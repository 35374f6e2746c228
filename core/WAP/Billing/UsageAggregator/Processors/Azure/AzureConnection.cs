/*
 * Obtains and caches an Azure AD access token for the Azure management endpoint using an
 * application's client credentials. Initialize must run first: it validates and stores the
 * settings, then fetches a token. GetToken returns the cached token and fetches a new one once it
 * has expired.
 */
using Microsoft.IdentityModel.Clients.ActiveDirectory;
using System;

namespace SelbeLix.WAP.Billing.UsageAggregator.Processors.Azure
{
    class AzureConnection
    {
        public bool Initialize(string tenantId, string appId, string password)
        {
            // Both IDs must parse as GUIDs; the parsed value is discarded.
            if (!Guid.TryParse(tenantId, out var id))
            {
                throw new ArgumentException("Tenant ID is invalid");
            }
            if (!Guid.TryParse(appId, out id))
            {
                throw new ArgumentException("Application ID is invalid");
            }
            if (string.IsNullOrEmpty(password))
            {
                throw new ArgumentException("Password is invalid");
            }

            _adalServiceUrl = "https://login.microsoftonline.com";
            _armBillingServiceUrl = "https://management.azure.com";
            _tenantId = tenantId;
            _applicationId = appId;
            _password = password;

            _isInitialized = true;
            // The token is fetched synchronously, so Initialize either returns true or throws.
            RefreshToken();   
            
            return true;
        }

        private void RefreshToken()
        {
            if (!_isInitialized)
            {
                throw new InvalidOperationException("Azure Connection Settings not initialized");
            }
            var authenticationContext = new AuthenticationContext($"{_adalServiceUrl}/{_tenantId}");
            var clientCredential = new ClientCredential(_applicationId, _password);
            // Blocking on Result wraps any failure in an AggregateException.
            _authResult = authenticationContext.AcquireTokenAsync($"{_armBillingServiceUrl}/", clientCredential).Result ; // try to get auth token

            if (_authResult == null)
            {
                throw new InvalidOperationException("Failed to obtain the JWT token");
            }
        }
        private bool HasTokenExpired()
        {
            if (_authResult == null)
            {
                return true;
            }

            // Offsets are compared as instants, so local time zone does not matter.
            return _authResult.ExpiresOn <= DateTimeOffset.Now;
                
        }

        /// <summary>
        /// Before Initialize, the null result counts as expired, so the refresh throws
        /// InvalidOperationException.
        /// </summary>
        public string GetToken()
        {
            if (HasTokenExpired())
            {
                RefreshToken();
            }
            return _authResult.AccessToken;
        }

        private string _adalServiceUrl;
        private string _armBillingServiceUrl;
        private string _tenantId;
        private string _applicationId;
        private string _password;
        private bool _isInitialized = false;

        private AuthenticationResult _authResult;
    }
}
