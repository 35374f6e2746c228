/*
 * Fetches subscription plans and tenants from a REST console over HTTPS and returns them as
 * deserialized lists. Each public call builds a fresh HttpClient through GetVacClientAsync, which
 * first gets an access token by POSTing a password grant to the token endpoint and then sends that
 * token as a Bearer header. Failures inside the try blocks are caught: the token fetch yields an
 * empty string, and the list fetches yield empty lists. Server certificates are accepted only when
 * no SSL policy errors are reported.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using SelbeLix.WAP.Billing.Common.DataContracts.VAC;
using SelbeLix.WAP.Billing.Common.DataContracts;
using Newtonsoft.Json;
using System.Net;


namespace SelbeLix.VAC.Provider
{
    public class VACRestClient
    {
        private const string URL = "https://console.example:1281";
        /// <summary>
        /// Shape of the token endpoint's JSON reply, of which only Access_token is read. Json.NET
        /// matches property names case-insensitively by default, so "access_token" fills
        /// Access_token.
        /// </summary>
        public class VacAuthorizationToken
        {
            public string Access_token { get; set; }

            public string Token_type { get; set; }

            public int Expires_in { get; set; }

            public string Refresh_token { get; set; }
        }

        private async Task<HttpClient> GetVacClientAsync(string apiName)
        {
            var handler = new WebRequestHandler { ServerCertificateValidationCallback = ValidateRemoteCertificate };

            var client = new HttpClient(handler);
            client.BaseAddress = new Uri(String.Format("{0}{1}{2}","https://console.example:1281","/v2",apiName));
            client.DefaultRequestHeaders.Accept.Clear();
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            string token = await GetToken();
            string authorizeHeaderValue = String.Format("Bearer {0}", token);
            client.DefaultRequestHeaders.Add("Authorization", authorizeHeaderValue);
            client.DefaultRequestHeaders.Add("ContentType", "application/json");
            return client;
        }

        /// <summary>
        /// Any failure, whether network, non-2xx status or unreadable JSON, returns string.Empty
        /// instead of throwing.
        /// </summary>
        private async Task<string> GetToken()
        {

            var handler = new WebRequestHandler { ServerCertificateValidationCallback = ValidateRemoteCertificate };

            var client = new HttpClient(handler);
            client.BaseAddress = new Uri("https://console.example:1281/token");
            client.DefaultRequestHeaders.Accept.Clear();
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            client.DefaultRequestHeaders.Add("Authorization", "Bearer");
            client.DefaultRequestHeaders.Add("ContentType", "application/x-www-form-urlencoded");
            HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Post, client.BaseAddress);
            var postData = new List<KeyValuePair<string, string>>();
            postData.Add(new KeyValuePair<string, string>("grant_type", "password"));
            postData.Add(new KeyValuePair<string, string>("username", "<VAC_USERNAME>"));
            postData.Add(new KeyValuePair<string, string>("password", "<VAC_PASSWORD>"));
            // FormUrlEncodedContent sets the body's own Content-Type to
            // application/x-www-form-urlencoded.
            request.Content = new FormUrlEncodedContent(postData);
            try
            {
                var response = await client.SendAsync(request);
                response.EnsureSuccessStatusCode();
                return JsonConvert.DeserializeObject<VacAuthorizationToken>(await response.Content.ReadAsStringAsync()).Access_token;
            }
            catch (Exception )
            {
                return string.Empty;
            }

        }

        /// <summary>
        /// An empty list can mean either that no plans exist or that the request or deserialization
        /// threw.
        /// </summary>
        public async Task<List<VacSubscriptionPlanOut>> GetVacSubscriptionPlansAsync()
        {
            HttpClient client = await GetVacClientAsync(VacRestApiCallConstants.VacPlan);
            try
            {
                var response = await client.GetAsync(client.BaseAddress);
                response.EnsureSuccessStatusCode();
                string responseJson = await response.Content.ReadAsStringAsync();
              return  JsonConvert.DeserializeObject<List<VacSubscriptionPlanOut>>(responseJson);
            }
            catch (Exception)
            {
                return new List<VacSubscriptionPlanOut>();
            }

        }
        public async Task<List<VacTenantOut>> GetVacTenantsAsync()
        {
            HttpClient client = await GetVacClientAsync(VacRestApiCallConstants.VacTenant);
            try
            {
                var response = await client.GetAsync(client.BaseAddress);
                response.EnsureSuccessStatusCode();
                string responseJson = await response.Content.ReadAsStringAsync();
               // A body of JSON "null" deserializes to null, not to an empty list.
               return JsonConvert.DeserializeObject<List<VacTenantOut>>(responseJson);
             
            }
            catch (Exception)
            {
                return new List<VacTenantOut>();
            }

        }

        /// <summary>
        /// Rejecting the certificate fails the TLS handshake inside SendAsync or GetAsync, and the
        /// callers' catch blocks turn that failure into an empty token or an empty list.
        /// </summary>
        private bool ValidateRemoteCertificate(object sender, X509Certificate certificate, X509Chain chain, System.Net.Security.SslPolicyErrors policyErrors)
        {
            return policyErrors == System.Net.Security.SslPolicyErrors.None;
        }
    }
}
