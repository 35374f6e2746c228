/*
 * Sets HTTP Basic authentication on an HttpClient by storing "username:password", UTF-8 encoded
 * and Base64 text, in its default Authorization header, so each later request sent through that
 * client carries it.
 */
namespace SelbeLix.WAP.Billing.Common
{
    using System;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Text;
    using SelbeLix.WAP.Common;

    public static class HttpClientExtensions
    {
        public static void ConfigureBasicAuthentication(this HttpClient httpClient, string username, string password)
        {
            var authorizationUsingBasicAuthentication = Convert.ToBase64String(Encoding.UTF8.GetBytes("{0}:{1}".FormatInvariantCulture(username, password)));
            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", authorizationUsingBasicAuthentication);
        }
    }
}
