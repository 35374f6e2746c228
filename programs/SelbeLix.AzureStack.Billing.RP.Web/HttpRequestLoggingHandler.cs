/*
 * Writes each HTTP exchange to System.Diagnostics.Trace as it passes through the Web API message
 * pipeline. The request and its body are written first, then the request goes on to the inner
 * handler, and the response and its body are written when it comes back. The response is returned
 * unchanged.
 */
#region References

using System.Diagnostics;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

#endregion

namespace SelbeLix.AzureStack.Billing.RP.Web
{
    /// <summary>
    /// Defines the http request logging.
    /// </summary>
    public class HttpRequestLoggingHandler : DelegatingHandler
    {
        /// <summary>
        /// Initializes a new instance of the HttpRequestLoggingHandler class.
        /// </summary>
        public HttpRequestLoggingHandler()
        {
        }

        /// <summary>
        /// Chains to the given inner handler. The parameterless constructor leaves the inner
        /// handler unset, which Web API fills in when the handler is added to
        /// HttpConfiguration.MessageHandlers.
        /// </summary>
        public HttpRequestLoggingHandler(HttpMessageHandler innerHandler) : base(innerHandler)
        {
        }

        /// <summary>
        /// The SendAsync method.
        /// </summary>
        /// <param name="request">The HTTPRequestMessage.</param>
        /// <param name="cancellationToken">The CancellationToken.</param>
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            Trace.WriteLine("------------------------------------------------------------------------------------------------");
            Trace.WriteLine("Request:");
            Trace.WriteLine(request.ToString());

            if (request.Content != null)
            {
                // ReadAsStringAsync buffers the content in memory, so the controller can still
                // read the body after it has been logged.
                Trace.WriteLine(await request.Content.ReadAsStringAsync().ConfigureAwait(false));
            }

            Trace.WriteLine("");

            // The request is logged before this call and the response after it, so the two halves
            // of the log bracket the whole downstream pipeline.
            var response = await base.SendAsync(request, cancellationToken).ConfigureAwait(false);

            Trace.WriteLine("Response:");
            Trace.WriteLine(response.ToString());

            if (response.Content != null)
            {
                Trace.WriteLine(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
            }

            Trace.WriteLine("------------------------------------------------------------------------------------------------");
            Trace.WriteLine("");

            return response;
        }
    }
}
