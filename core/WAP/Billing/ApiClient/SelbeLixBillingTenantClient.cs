/*
 * Holds the state and plumbing shared by every partial of this client: one HttpClient, the base
 * endpoint and the URL format object. Each constructor picks an authentication style, either a
 * caller-supplied handler, a bearer token or basic credentials. The basic-auth constructor also
 * clears the registered service path, which changes the URL layout. Every endpoint method calls
 * CreateTenantUri to fill in the controller path, then CreateRequestUri to join it to the base
 * endpoint. EnsureSucessStatusCode turns any failed response into an HttpException 500 carrying
 * the best message it can pull from the body.
 */
using SelbeLix.Common;
using SelbeLix.WAP.Billing.ApiClient.Tenant;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Billing.Common.Settings;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using System.Web.Http;

namespace SelbeLix.WAP.Billing.ApiClient
{
    /// <summary>
    /// Portal Tenant APIs
    /// </summary>
    public partial class SelbeLixBillingTenantClient
    {
        /// <summary>
        /// Created once per client instance, and every request from every partial goes through it.
        /// Its auth header and timeout are set only in the constructors.
        /// </summary>
        protected readonly System.Net.Http.HttpClient httpClient;
        /// <summary>
        /// The field initializer runs before any constructor body, so the first two constructors
        /// read this constant. The basic-auth constructor replaces it with an empty string.
        /// </summary>
        private readonly string RegisteredServiceName = Constants.RegisteredServiceName;

        /// <summary>
        /// For example, a service name "x" makes this "services/x". The basic-auth constructor sets
        /// it to empty.
        /// </summary>
        public string RegisteredPath
        {
            get;
            private set;
        }

        /// <summary>
        /// Supplies TenantControllerUrlFormat to CreateTenantUri. The constructors build it from
        /// the service name, the path and a bool that is true only for basic auth.
        /// </summary>
        public TenantRequestUrls Urls
        {
            get;
            private set;
        }

        /// <summary>
        /// Base against which CreateRequestUri resolves every relative path. The constructors
        /// reject null.
        /// </summary>
        private Uri BaseEndpoint
        {
            get;
            set;
        }

        /// <summary>
        /// All authentication is left to the supplied handler. No default headers or timeout are
        /// set here.
        /// </summary>
        public SelbeLixBillingTenantClient(Uri baseEndpoint, MessageProcessingHandler handler)
        {
            // Urls is built before the null check, so a null endpoint still throws
            // ArgumentNullException, but only after the path fields are set.
            this.RegisteredPath = "services/" + this.RegisteredServiceName;
            this.Urls = new TenantRequestUrls(this.RegisteredServiceName, this.RegisteredPath, false);

            if (baseEndpoint == null)
            {
                throw new ArgumentNullException("baseEndpoint");
            }

            this.BaseEndpoint = baseEndpoint;
            this.httpClient = new HttpClient(handler);
        }

        /// <summary>
        /// initialize the bearer token
        /// does not have the logic to auto renew the token
        /// </summary>
        public SelbeLixBillingTenantClient(Uri baseEndpoint, string bearerToken, TimeSpan? timeout = null)
        {
            this.RegisteredPath = "services/" + this.RegisteredServiceName;
            this.Urls = new TenantRequestUrls(this.RegisteredServiceName, this.RegisteredPath, false);

            if (baseEndpoint == null)
            {
                throw new ArgumentNullException("baseEndpoint");
            }

            this.BaseEndpoint = baseEndpoint;
            this.httpClient = new HttpClient();
            // Sends the token as-is on every request. The token is fixed for the client's
            // lifetime.
            this.httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", bearerToken);
            // A null timeout keeps HttpClient's default timeout.
            if (timeout != null)
            {
                this.httpClient.Timeout = timeout.Value;
            }
        }

        /// <summary>
        /// Passes the stored user name and password on to the basic-auth constructor. A null creds
        /// throws NullReferenceException before that constructor runs.
        /// </summary>
        public SelbeLixBillingTenantClient(Uri baseEndpoint, SelbeLixBillingApiAccountCreds creds)
            : this(baseEndpoint, creds.UserName, creds.Password)
        {
        }

        /// <summary>
        /// initialize the basic authentication
        /// </summary>
        public SelbeLixBillingTenantClient(Uri baseEndpoint, string userName, string password, string tenantUserid = null, TimeSpan? timeout = null)
        {
            if (baseEndpoint == null)
            {
                throw new ArgumentNullException("baseEndpoint");
            }

            this.BaseEndpoint = baseEndpoint;
            // Clears the service name and path, and passes true to TenantRequestUrls, so
            // basic-auth clients build URLs without the "services/" prefix the other constructors
            // use.
            RegisteredServiceName = String.Empty;
            RegisteredPath = String.Empty;
            Urls = new TenantRequestUrls(this.RegisteredServiceName, this.RegisteredPath, true);

            var credential = string.Format("{0}:{1}", userName, password);
            // Basic credentials are "user:password" encoded as ASCII and then Base64; for example,
            // "a:b" becomes "YTpi". Any non-ASCII character becomes '?' before encoding.
            var encodedCredential = Convert.ToBase64String(Encoding.ASCII.GetBytes(credential));

            this.httpClient = new HttpClient();
            this.httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", encodedCredential);
            // The user header is added only for a non-empty tenantUserid. Otherwise requests carry
            // only the Basic header.
            if (!String.IsNullOrEmpty(tenantUserid))
            {
                this.httpClient.DefaultRequestHeaders.Add("x-ca-usageandbilling-username", tenantUserid);
            }
            if (timeout != null)
            {
                this.httpClient.Timeout = timeout.Value;
            }
        }


        /// <summary>
        /// to raise an HTTP exception if any error occurs in the server
        /// </summary>
        protected static void EnsureSucessStatusCode(HttpResponseMessage response)
        {
            // Returns quietly on any 2xx status. On any failure it throws HttpException with code
            // 500, whatever the real status was.
            if (response.IsSuccessStatusCode)
            {
                return;
            }

            // Blocks to read the error body as text. That text becomes the fallback message
            // whenever parsing does not yield one.
            var strException = response.Content.ReadAsStringAsync().Result;
            string errorMessage = null;
            try
            {
                // The body must be a JSON object whose values are all strings. Anything else
                // throws, the empty catch swallows it, and the raw body is used.
                var errorDictionary = JsonConvert.DeserializeObject<Dictionary<string, string>>(strException);
                if (errorDictionary != null)
                {
                    // For example, {"ShowStackTraceInUI":"True","FullException":"x"} gives "x". If
                    // a needed key is missing, the lookup throws KeyNotFoundException, which is
                    // swallowed, and the raw body is used.
                    if (errorDictionary["ShowStackTraceInUI"].ToLower() == "true")
                    {
                        errorMessage = errorDictionary["FullException"];
                    }
                    else
                    {
                        errorMessage = errorDictionary["ExceptionMessage"];
                    }
                }
            }
            catch (Exception)
            {
            }
            // errorMessage is null when the body was the JSON literal null, when parsing failed or
            // when a key was missing. In each of those cases the unparsed body text is the
            // message.
            if (errorMessage != null)
                throw (new System.Web.HttpException(500, errorMessage));
            else
                throw (new System.Web.HttpException(500, strException));
        }

        /// <summary>
        /// Generic GET helper. It fails with HttpRequestException rather than HttpException, and
        /// ResponseHeadersRead lets the body stream while ReadAsAsync runs.
        /// </summary>
        private async Task<T> GetAsync<T>(Uri requestUrl)
        {
            var response = await this.httpClient.GetAsync(requestUrl, HttpCompletionOption.ResponseHeadersRead);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadAsAsync<T>();
        }

        /// <summary>
        /// Serializes the content as XML, not JSON, and throws HttpRequestException on any
        /// non-success status.
        /// </summary>
        private async Task PostAsync<T>(Uri requestUrl, T content)
        {
            var response = await this.httpClient.PostAsXmlAsync(requestUrl.ToString(), content);
            response.EnsureSuccessStatusCode();
        }

        /// <summary>
        /// Serializes the content as JSON with PUT and throws HttpRequestException on any
        /// non-success status.
        /// </summary>
        private async Task PutAsync<T>(Uri requestUrl, T content)
        {
            var response = await this.httpClient.PutAsJsonAsync(requestUrl.ToString(), content);
            response.EnsureSuccessStatusCode();
        }

        protected Uri CreateRequestUri(string relativePath, string queryString = "")
        {
            Uri endpoint = new Uri(this.BaseEndpoint, relativePath);
            var uriBuilder = new UriBuilder(endpoint);
            // UriBuilder adds the leading "?" itself. The default empty string leaves the URL with
            // no query at all.
            uriBuilder.Query = queryString;

            return uriBuilder.Uri;
        }
        /// <summary>
        /// Fills the format from Urls with the subscription id as {0}, the controller as {1} and
        /// the action as {2}. InvariantCulture keeps the result independent of the current culture.
        /// </summary>
        public string CreateTenantUri(string subscriptionId, string controller, string action)
        {
            return string.Format(
                CultureInfo.InvariantCulture,
                this.Urls.TenantControllerUrlFormat,
                subscriptionId,
                controller,
                action);
        }
    }

}
