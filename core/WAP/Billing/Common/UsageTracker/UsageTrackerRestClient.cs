using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using System.Web;

namespace SelbeLix.WAP.Billing.Common.UsageTracker
{
    /// <summary>
    /// A simple REST client to use with Usage Tracker REST API
    /// </summary>
    internal class UsageTrackerRestClient
    {
        public Uri BaseEndpoint { get; set; }
        public HttpClient httpClient;
        private string _apiUser;
        private string _apiKey;

        /// <summary>
        /// Throws UriFormatException from new Uri when baseEndpoint is not an absolute URI.
        /// </summary>
        public UsageTrackerRestClient(string baseEndpoint, string apiUser, string apiKey, TimeSpan? timeout = null) :
            this(new Uri(baseEndpoint), apiUser, apiKey, timeout)
        {
        }

        public UsageTrackerRestClient(Uri baseEndpoint, string apiUser, string apiKey, TimeSpan? timeout = null)
        {
            if (baseEndpoint == null)
                throw new ArgumentNullException("baseEndpoint");

            this.BaseEndpoint = baseEndpoint;
            _apiUser = apiUser;
            _apiKey = apiKey;

            httpClient = new HttpClient();
            httpClient.BaseAddress = baseEndpoint;
            // Create the Basic auth header.
            string encodingPair = string.Format("{0}:{1}", this._apiUser, this._apiKey);
            string encodedCredentials = Convert.ToBase64String(Encoding.UTF8.GetBytes(encodingPair));
            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", encodedCredentials);

            // Without a timeout the HttpClient default stays in place.
            if (timeout != null)
            {
                httpClient.Timeout = timeout.Value;
            }
        }

        public async Task<T> GetAsync<T>(Uri requestUrl)
        {
            // ResponseHeadersRead returns once headers arrive, so the status can be checked before
            // the body is read.
            var responseMsg = await httpClient.GetAsync(requestUrl, HttpCompletionOption.ResponseHeadersRead);
            EnsureSucessStatusCode(responseMsg);
            return await responseMsg.Content.ReadAsAsync<T>();
        }
        /// <summary>
        /// POSTs the specified object of type T on the specified Uri and waits for the response. 
        /// </summary>
        public async Task PostAsync<T>(Uri requestUrl, T content)
        {
            // This overload sends the body as XML, while PutAsync sends JSON; the service must
            // accept each format on its endpoint.
            var responseMsg = await httpClient.PostAsXmlAsync<T>(requestUrl.ToString(), content);
            EnsureSucessStatusCode(responseMsg);
        }

        /// <summary>
        /// POSTs the specified object of type T on the specified Uri and waits for the response. 
        /// </summary>
        public async Task<K> PostAsync<T, K>(Uri requestUrl, T content)
        {
            var responseMsg = await httpClient.PostAsXmlAsync<T>(requestUrl.ToString(), content);
            EnsureSucessStatusCode(responseMsg);
            return await responseMsg.Content.ReadAsAsync<K>();
        }

        /// <summary>
        /// PUTs the specified object of type T on the specified Uri and waits for the response. 
        /// </summary>
        public async Task PutAsync<T>(Uri requestUrl, T content)
        {
            var responseMsg = await httpClient.PutAsJsonAsync(requestUrl.ToString(), content);
            EnsureSucessStatusCode(responseMsg);
        }

        /// <summary>
        /// Creates a request URI for REST API relative to the Usage Tracker base endpoint
        /// </summary>
        /// <param name="relativePath">The relative path in the URL.</param>
        /// <param name="queryString">The querystring.</param>
        /// <returns></returns>
        public Uri CreateRequestUri(string relativePath, string queryString = "")
        {
            var endpointUri = new Uri(this.BaseEndpoint, relativePath);
            var uriBuilder = new UriBuilder(endpointUri);
            // Assigning Query replaces any query already present on relativePath.
            uriBuilder.Query = queryString;
            return uriBuilder.Uri;
        }

        // A simple extension of EnsureSuccesStatusCode to check for non successful status codes and return the response content in a HttpException 
        protected static void EnsureSucessStatusCode(HttpResponseMessage response)
        {
            if (!response.IsSuccessStatusCode)
            {
                // Blocks on the body read so the server's error text becomes the exception
                // message; every failure status is reported as 500.
                string errorMessage = response.Content.ReadAsStringAsync().Result;

                throw new HttpException(500, errorMessage);
            }
        }
    }
}
