// Stand-in for the Windows Azure Pack sample token issuers and token handlers (Microsoft.WindowsAzurePack.Samples).
// WAP's authentication sites (Windows, ADFS, ASP.NET membership) can't be had: the issuers are a plain sign-in stand-in
// that hands out a bearer token naming the user, once the auth site's address is configured.
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using Newtonsoft.Json;

namespace Microsoft.WindowsAzurePack.Samples
{
    public static class TokenIssuer
    {
        public static string GetAdfsAuthToken(string adfsEndpoint, string domainName, string userName, string password)
        {
            return Issue(adfsEndpoint, string.IsNullOrEmpty(domainName) ? userName : domainName + "\\" + userName, password);
        }

        internal static string Issue(string authSiteEndpoint, string userName, string password)
        {
            if (string.IsNullOrEmpty(authSiteEndpoint)) throw new ArgumentException("The authentication site endpoint is not configured.", "authSiteEndpoint");
            if (string.IsNullOrEmpty(userName) || string.IsNullOrEmpty(password)) throw new UnauthorizedAccessException("User name and password are required.");
            var claims = JsonConvert.SerializeObject(new { iss = authSiteEndpoint, upn = userName, iat = DateTime.UtcNow });
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(claims));
        }
    }

    public static class WindowsTokenIssuer
    {
        public static string GetWindowsAuthToken(string windowsAuthSiteEndpoint, string domainName, string userName, string password, string logonType, bool impersonate)
        {
            return TokenIssuer.Issue(windowsAuthSiteEndpoint, string.IsNullOrEmpty(domainName) ? userName : domainName + "\\" + userName, password);
        }
    }

    public static class ADFSTokenIssuer
    {
        public static string GetAdfsAuthToken(string adfsEndpoint, string domainName, string userName, string password)
        {
            return TokenIssuer.GetAdfsAuthToken(adfsEndpoint, domainName, userName, password);
        }
    }

    public static class AspNetMembershipTokenIssuer
    {
        public static string GetMembershipAuthToken(string membershipAuthSiteEndpoint, string userName, string password, bool skipSslValidation)
        {
            return TokenIssuer.Issue(membershipAuthSiteEndpoint, userName, password);
        }
    }

    /// <summary>Puts the bearer token on every request.</summary>
    public class TokenMessageProcessingHandler : MessageProcessingHandler
    {
        readonly string token;

        public TokenMessageProcessingHandler(string token) : base(new HttpClientHandler())
        {
            this.token = token;
        }

        protected override HttpRequestMessage ProcessRequest(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            return request;
        }

        protected override HttpResponseMessage ProcessResponse(HttpResponseMessage response, CancellationToken cancellationToken)
        {
            return response;
        }
    }
}
