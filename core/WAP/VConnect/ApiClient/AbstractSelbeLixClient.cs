/*
 * Base for HTTP clients of the vConnect API. Each public constructor first runs the private one,
 * which checks and stores the endpoint. It then stores its handler source and calls GetHttpClient,
 * so the HttpClient is built once, at construction, from whichever source was given. Derived
 * clients build request URIs from BaseEndpoint with CreateRequestUri and pass responses to
 * EnsureSucessStatusCode, which turns failures into exceptions.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;

namespace SelbeLix.WAP.VConnect.ApiClient
{
    /// <summary>
    /// What the vConnect tenant and admin clients share: the endpoint, the registered service path,
    /// the HttpClient (from a handler factory, a handler or a bearer token), request URIs and error responses.
    /// </summary>
    public abstract class AbstractSelbeLixClient
    {
        protected HttpClient httpClient;
        /// <summary>
        /// Only the bearer-token constructor sets this, and it does so before GetHttpClient reads
        /// it; the other constructors keep the HttpClient default timeout.
        /// </summary>
        protected TimeSpan? _timeout;

        private readonly MessageHandlerFactoryDelegate handlerDelegate;
        private readonly HttpMessageHandler handler;
        private readonly string bearerToken;

        public Uri BaseEndpoint { get; protected set; }

        public string RegisteredServiceName { get; protected set; }

        public string RegisteredPath { get; protected set; }

        /// <summary>
        /// Leaves BaseEndpoint and httpClient null, so a derived class using it must set them
        /// itself.
        /// </summary>
        protected AbstractSelbeLixClient()
        {
        }

        protected AbstractSelbeLixClient(Uri baseEndpoint, MessageHandlerFactoryDelegate handlerDelegate)
            : this(baseEndpoint)
        {
            this.handlerDelegate = handlerDelegate;
            // GetHttpClient is virtual and called from here, so an override runs before the
            // derived class's constructor body has set that class's own fields.
            httpClient = GetHttpClient();
        }

        protected AbstractSelbeLixClient(Uri baseEndpoint, MessageProcessingHandler handler)
            : this(baseEndpoint)
        {
            this.handler = handler;
            httpClient = GetHttpClient();
        }

        protected AbstractSelbeLixClient(Uri baseEndpoint, string bearerToken, TimeSpan? timeout = null)
            : this(baseEndpoint)
        {
            this.bearerToken = bearerToken;
            _timeout = timeout;
            httpClient = GetHttpClient();
        }

        private AbstractSelbeLixClient(Uri baseEndpoint)
        {
            if (baseEndpoint == null)
            {
                throw new ArgumentNullException("baseEndpoint");
            }
            BaseEndpoint = baseEndpoint;
        }

        /// <summary>
        /// A new HttpClient on the factory's handler, the given handler (not disposed with the client) or the bearer token.
        /// </summary>
        protected virtual HttpClient GetHttpClient()
        {
            HttpClient client;
            if (handlerDelegate != null)
            {
                client = new HttpClient(handlerDelegate());
            }
            else if (handler != null)
            {
                // With disposeHandler false, disposing the client leaves the given handler open,
                // so one handler can serve several clients; the factory's handler, by contrast, is
                // disposed with its client.
                client = new HttpClient(handler, false);
            }
            else
            {
                client = new HttpClient();
                if (!string.IsNullOrEmpty(bearerToken))
                {
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", bearerToken);
                }
            }
            if (_timeout.HasValue)
            {
                client.Timeout = _timeout.Value;
            }
            return client;
        }

        protected Uri CreateRequestUri(string relativePath, string queryString = "")
        {
            var uriBuilder = new UriBuilder(new Uri(BaseEndpoint, relativePath));
            // Replaces any query the relative path carried.
            uriBuilder.Query = queryString;
            return uriBuilder.Uri;
        }

        /// <summary>
        /// Throws an HttpException carrying the server's exception message (or the whole body) for a failed response.
        /// </summary>
        protected static void EnsureSucessStatusCode(HttpResponseMessage response)
        {
            if (response.IsSuccessStatusCode)
            {
                return;
            }

            // Reads the body synchronously by blocking on the task.
            var body = response.Content == null ? string.Empty : response.Content.ReadAsStringAsync().Result;
            string errorMessage = null;
            try
            {
                var error = JsonConvert.DeserializeObject<Dictionary<string, object>>(body);
                object message;
                // ExceptionMessage is preferred over Message when both exist.
                if (error != null && (error.TryGetValue("ExceptionMessage", out message) || error.TryGetValue("Message", out message)))
                {
                    errorMessage = Convert.ToString(message);
                }
            }
            catch (JsonException)
            {
            }
            // For example, body {"Message":"Not found"} with status 404 gives HttpException(404,
            // "Not found"). A body that isn't a JSON object fails to parse, the error is caught
            // above, and the body itself becomes the message. An empty body gives an empty
            // message.
            throw new System.Web.HttpException((int)response.StatusCode, errorMessage ?? body);
        }
    }
}
