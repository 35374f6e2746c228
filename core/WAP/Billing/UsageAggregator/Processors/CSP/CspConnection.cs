/*
 * Keeps the settings for a username-and-password sign-in and caches the access token it obtains
 * for one fixed resource. Initialize checks and stores the inputs, marks the instance ready and
 * fetches a first token at once. GetAuthenticationResult returns the cached token and fetches a
 * new one only when none is held or its expiry has passed. RefreshToken refuses to run before
 * Initialize has succeeded.
 */
using Microsoft.IdentityModel.Clients.ActiveDirectory;
using System;

namespace SelbeLix.WAP.Billing.UsageAggregator.Processors.CSP
{
    public class CspConnection
    {
        public bool Initialize(string appId, string userName, string password, string commonDomain)
        {
            if (string.IsNullOrEmpty(userName))
                throw new ArgumentException("Username is invalid");

            Guid appGuid;
            // The ID must parse as a GUID, but the original string is what gets stored and sent
            // when a token is requested.
            if (Guid.TryParse(appId, out appGuid) == false)
                throw new ArgumentException("Application ID is invalid");

            if (string.IsNullOrEmpty(password))
                throw new ArgumentException("Password is invalid");

            if (string.IsNullOrEmpty(commonDomain))
                throw new ArgumentException("CommonDomain is invalid");

            _adalServiceUrl = "https://login.windows.net";
            _resourceUrl = "https://api.partnercenter.microsoft.com";
            _userName = userName;
            _applicationId = appId;
            _password = password;
            _commonDomain = commonDomain;
            _isInitialized = true;

            // The token is fetched eagerly, so bad credentials or an unreachable authority fail
            // here rather than on first use.
            RefreshToken();

            return true;
        }

        private void RefreshToken()
        {
            if (_isInitialized != true) throw new InvalidOperationException("CSP Connection Settings not initialized");

            var authenticationUrl = new UriBuilder(_adalServiceUrl);
            // The tenant domain becomes the URL path, so the authority is the sign-in host
            // followed by that domain.
            authenticationUrl.Path = _commonDomain;
            UserPasswordCredential credentials = new UserPasswordCredential(_userName, _password);
            AuthenticationContext authContext = new AuthenticationContext(authenticationUrl.Uri.AbsoluteUri);
            // .Result blocks the caller until the request finishes, and a failure surfaces wrapped
            // in an AggregateException.
            _authResult = authContext.AcquireTokenAsync(_resourceUrl, _applicationId, credentials).Result;

            if (_authResult == null)
                throw new InvalidOperationException("CSP Connection: Failed to obtain the JWT token");
        }

        private bool HasTokenExpired()
        {
            if (_authResult == null) return true;
            // DateTimeOffset compares instants, so the local offset of Now does not skew the
            // expiry check.
            if (_authResult.ExpiresOn <= DateTimeOffset.Now) return true;
            return false;
        }

        public AuthenticationResult GetAuthenticationResult()
        {
            if (HasTokenExpired()) RefreshToken();
            return _authResult;
        }

        #region

        private string _adalServiceUrl;
        private string _resourceUrl;
        private string _userName;
        private string _applicationId;
        private string _password;
        private string _commonDomain;
        private bool _isInitialized;

        AuthenticationResult _authResult = null;

        #endregion
    }
}
