// Stands in for ADAL (Microsoft.IdentityModel.Clients.ActiveDirectory): the authentication context, its credentials,
// token cache, result and service error. There is no sign-in service here: the context signs in in memory. Per
// authority tenant and client id (or user name) the first sign-in records its secret (client secret, certificate
// thumbprint or password); a later sign-in with another secret is refused (AdalServiceException, invalid_client or
// invalid_grant). A token is an unsigned JWT naming the tenant, the client (and user) and the resource, expiring an
// hour after it was issued; an unexpired token for the same sign-in and resource is taken from the token cache.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Microsoft.IdentityModel.Clients.ActiveDirectory
{
    public class AdalException : Exception
    {
        public AdalException(string errorCode, string message) : base(message) { ErrorCode = errorCode; }
        public string ErrorCode { get; }
    }

    /// <summary>The sign-in service's refusal, with its OAuth error code and HTTP status.</summary>
    public class AdalServiceException : AdalException
    {
        public AdalServiceException(string errorCode, string message, int statusCode) : base(errorCode, message) { StatusCode = statusCode; }
        public int StatusCode { get; }
    }

    public class ClientCredential
    {
        public ClientCredential(string clientId, string clientSecret) { ClientId = clientId; ClientSecret = clientSecret; }
        public string ClientId { get; }
        internal string ClientSecret { get; }
    }

    public class ClientAssertionCertificate
    {
        public ClientAssertionCertificate(string clientId, X509Certificate2 certificate)
        {
            ClientId = clientId;
            Certificate = certificate ?? throw new ArgumentNullException(nameof(certificate));
        }
        public string ClientId { get; }
        public X509Certificate2 Certificate { get; }
    }

    public class UserPasswordCredential
    {
        public UserPasswordCredential(string userName, string password) { UserName = userName; Password = password; }
        internal string UserName { get; }
        internal string Password { get; }
    }

    public class AuthenticationResult
    {
        internal AuthenticationResult(string accessToken, DateTimeOffset expiresOn) { AccessToken = accessToken; ExpiresOn = expiresOn; }
        public string AccessToken { get; }
        public DateTimeOffset ExpiresOn { get; }
    }

    /// <summary>The tokens issued, by sign-in and resource. Contexts made without a cache share one.</summary>
    public class TokenCache
    {
        public static TokenCache DefaultShared { get; } = new TokenCache();
        internal readonly Dictionary<string, AuthenticationResult> Items = new Dictionary<string, AuthenticationResult>();

        public void Clear() { lock (Items) Items.Clear(); }
    }

    public class AuthenticationContext
    {
        /// <summary>The secret recorded at each tenant's first sign-in of a client or user.</summary>
        private static readonly Dictionary<string, string> Secrets = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public AuthenticationContext(string authority) : this(authority, true) { }

        /// <summary>The authority is not looked up: any address names its tenant.</summary>
        public AuthenticationContext(string authority, bool validateAuthority) { Authority = new Uri(authority).AbsoluteUri; }

        public string Authority { get; }
        public TokenCache TokenCache { get; } = TokenCache.DefaultShared;

        /// <summary>The authority's first path segment: the tenant's id or domain ("common" when there is none).</summary>
        private string Tenant => new Uri(Authority).Segments.Skip(1).FirstOrDefault()?.TrimEnd('/') ?? "common";

        public async Task<AuthenticationResult> AcquireTokenAsync(string resource, ClientCredential clientCredential)
            => SignIn(resource, clientCredential.ClientId, null, clientCredential.ClientSecret, "invalid_client", 401);

        public async Task<AuthenticationResult> AcquireTokenAsync(string resource, ClientAssertionCertificate clientCertificate)
            => SignIn(resource, clientCertificate.ClientId, null, clientCertificate.Certificate.Thumbprint, "invalid_client", 401);

        public async Task<AuthenticationResult> AcquireTokenAsync(string resource, string clientId, UserPasswordCredential userCredential)
            => SignIn(resource, clientId, userCredential.UserName, userCredential.Password, "invalid_grant", 400);

        private AuthenticationResult SignIn(string resource, string clientId, string userName, string secret, string refusal, int status)
        {
            if (string.IsNullOrEmpty(resource)) throw new ArgumentNullException(nameof(resource));
            if (string.IsNullOrEmpty(clientId)) throw new ArgumentNullException(nameof(clientId));
            var tenant = Tenant;
            var account = tenant + "|" + (userName ?? clientId);
            lock (Secrets)
            {
                if (!Secrets.TryGetValue(account, out var known)) Secrets[account] = secret;
                else if (known != secret)
                    throw new AdalServiceException(refusal, userName == null
                        ? "The client secret or certificate of application '" + clientId + "' in tenant '" + tenant + "' is not the one it signs in with."
                        : "Invalid user name or password for '" + userName + "' in tenant '" + tenant + "'.", status);
            }
            var cacheKey = account + "|" + clientId + "|" + resource;
            lock (TokenCache.Items)
            {
                if (TokenCache.Items.TryGetValue(cacheKey, out var cached) && cached.ExpiresOn > DateTimeOffset.UtcNow.AddMinutes(5)) return cached;
                var issued = DateTimeOffset.UtcNow;
                var claims = new JObject { ["aud"] = resource, ["iss"] = Authority, ["tid"] = tenant, ["appid"] = clientId,
                    ["iat"] = issued.ToUnixTimeSeconds(), ["nbf"] = issued.ToUnixTimeSeconds(), ["exp"] = issued.AddHours(1).ToUnixTimeSeconds(),
                    ["jti"] = Guid.NewGuid().ToString() };
                if (userName != null) claims["upn"] = userName;
                var token = Base64Url(new JObject { ["typ"] = "JWT", ["alg"] = "none" }) + "." + Base64Url(claims) + ".";
                return TokenCache.Items[cacheKey] = new AuthenticationResult(token, issued.AddHours(1));
            }
        }

        private static string Base64Url(JObject json)
            => Convert.ToBase64String(Encoding.UTF8.GetBytes(json.ToString(Newtonsoft.Json.Formatting.None))).TrimEnd('=').Replace('+', '-').Replace('/', '_');
    }
}
