/*
 * Wraps one HttpClient bound to a base endpoint and sends each request with an Authorization
 * header built once from a user name and password. Callers build absolute URIs with
 * CreateRequestUri and pass them to the Get, Post or Put helpers. Each helper disposes its
 * response and runs EnsureSucessStatusCode before reading any body, so a failed call throws
 * instead of returning data.
 */
namespace SelbeLix.WAP.VConnect.Common.UsageTracker
{
    using System;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Text;
    using System.Threading.Tasks;
    using System.Net.Http.Formatting;
    using System.Web;

    internal class UsageTrackerRestClient
    {
        /// <summary>
        /// The string form goes through the Uri constructor, so a null or malformed endpoint fails
        /// there before the null check below is reached.
        /// </summary>
        public UsageTrackerRestClient(string baseEndpoint, string userName, string password, TimeSpan? timeout = null)
            : this(new Uri(baseEndpoint), userName, password, timeout)
        {
        }

        public UsageTrackerRestClient(Uri baseEndpoint, string userName, string password, TimeSpan? timeout = null)
        {
            if (baseEndpoint == null)
            {
                throw new ArgumentNullException(e.ry(-944050242));
            }

            this.BaseEndpoint = baseEndpoint;
            this.userName = userName;
            this.password = password;

            this.httpClient = new HttpClient();
            this.httpClient.BaseAddress = baseEndpoint;
            
            // The user name and password are formatted into one string, UTF-8 encoded and Base64
            // encoded to form the header parameter, which every request reuses.
            string credentials = string.Format(e.ry(-944101478), this.userName, this.password);
            string base64Credentials = Convert.ToBase64String(Encoding.UTF8.GetBytes(credentials));

            this.httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(e.ry(-944050253), base64Credentials);

            // When no timeout is given, HttpClient keeps its default of 100 seconds.
            if (timeout != null)
            {
                this.httpClient.Timeout = timeout.Value;
            }
        }

        public Uri BaseEndpoint {get; set;}

        public HttpClient httpClient;

        private string userName;

        private string password;

        public async Task<T> GetAsync<T>(Uri uri)
        {
            // ResponseHeadersRead returns once the headers arrive, so the body is read by
            // ReadAsAsync before the using block disposes the response.
            using (HttpResponseMessage response = await this.httpClient.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead))
            {
                EnsureSucessStatusCode(response);
                T resp = await response.Content.ReadAsAsync<T>();
                return resp;
            }
        }

        public async Task PostAsync<T>(Uri uri, T content)
        {
            // Posts serialize the body as XML, while PutAsync below serializes it as JSON.
            using (HttpResponseMessage response = await this.httpClient.PostAsXmlAsync(uri.ToString(), content))
            {
                EnsureSucessStatusCode(response);
            }
        }

        public async Task<K> PostAsync<T, K>(Uri uri, T content)
        {
            using (HttpResponseMessage response = await this.httpClient.PostAsXmlAsync(uri.ToString(), content))
            {
                EnsureSucessStatusCode(response);
                K resp = await response.Content.ReadAsAsync<K>();
                return resp;
            }
        }

        public async Task PutAsync<T>(Uri uri, T content)
        {
            using (HttpResponseMessage response = await this.httpClient.PutAsJsonAsync(uri.ToString(), content))
            {
                EnsureSucessStatusCode(response);
            }
        }

        /// <summary>
        /// The relative path is resolved against BaseEndpoint, and the query replaces any query
        /// already in relativeUri; the empty default leaves the URI with no query.
        /// </summary>
        public Uri CreateRequestUri(string relativeUri, string queryString = "")
        {
            var uriBuilder = new UriBuilder(new Uri(this.BaseEndpoint, relativeUri));
            uriBuilder.Query = queryString;
            return uriBuilder.Uri;
        }

        protected static void EnsureSucessStatusCode(HttpResponseMessage response)
        {
            if (!response.IsSuccessStatusCode)
            {
                // Blocks on the body read, then throws HttpException with status 500 for every
                // non-success response, so callers get the body text as the message but not the
                // real status code.
                string content = response.Content.ReadAsStringAsync().Result;
                throw new HttpException(500, content);
            }
        }
    }
}
