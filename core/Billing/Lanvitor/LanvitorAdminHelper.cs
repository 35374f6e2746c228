/*
 * Fetches subscription information over HTTP from the API whose endpoint and credentials come from
 * HybrSettings. The constructor builds one HttpClient with the configured base address, basic
 * authentication and a handler whose certificate callback checks the server certificate.
 * GetHybrSubscriptionInfo reuses that client for every query and turns a successful response into
 * a WapSubscription.
 */
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.Settings;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System;

namespace SelbeLix.Billing.Lanvitor
{
    public class LanvitorAdminHelper
    {
        private readonly HybrSettings _settings;
        private readonly HttpClient _httpClient;
        public LanvitorAdminHelper(HybrSettings settings)
        {
            _settings = settings;
            _httpClient = GetHttpClient();
        }

        private HttpClient GetHttpClient()
        {
            // The handler must be attached here because the certificate callback belongs to the
            // handler and cannot be set on the HttpClient afterwards.
            HttpClient httpClient = new HttpClient(GetWebRequestHandler())
            {
                BaseAddress = new Uri(_settings.HybrApiEndpoint)
            };
            httpClient.ConfigureBasicAuthentication(_settings.HybrApiUsername, _settings.HybrApiPassword);
            return httpClient;
        }

        public async Task<WapSubscription> GetHybrSubscriptionInfo(string subscriptionId)
        {
            // The relative path is resolved against BaseAddress, so the query goes to
            // HybrApiEndpoint followed by api/subscriptions.
            string endpoint = SelbeLix.WAP.Common.SelbeLixExtensions.FormatInvariantCulture("api/subscriptions?subscriptionId={0}", subscriptionId);
            var response = _httpClient.GetAsync(endpoint).Result;
            // Any non-success status throws here, before the body is read, so callers never
            // receive a partly filled subscription.
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsAsync<WapSubscription>();
        }

        private WebRequestHandler GetWebRequestHandler()
        {
            return new WebRequestHandler { ServerCertificateValidationCallback = ValidateRemoteCertificate };
        }

        private bool ValidateRemoteCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors policyErrors)
        {
            // The server certificate is accepted only when there are no policy errors, so a name
            // mismatch or chain error makes the request fail.
            return policyErrors == SslPolicyErrors.None;
        }
    }
}
