/*
 * Adds the caller's bearer token and a username header, taken from the current HTTP context, to
 * each outgoing admin API request. Responses pass through unchanged. Disposal is recorded in
 * IsDisposed, which ClientFactory reads to decide when a fresh handler is needed.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Web;
using Microsoft.WindowsAzure.Management;

namespace SelbeLix.WAP.VConnect.AdminExtension
{
	/// <summary>
	/// Implements a message processing handler for injecting the authorization header into
	/// admin API requests.
	/// </summary>
	public class BearerMessageProcessingHandler : MessageProcessingHandler
	{
		/// <summary>
		/// Set by Dispose just before base disposal; ClientFactory reads it to decide whether its
		/// cached handler must be rebuilt.
		/// </summary>
		public bool IsDisposed { get; set; }

		public BearerMessageProcessingHandler(HttpMessageHandler innerHandler) : base(innerHandler)
		{
		}

        protected override HttpRequestMessage ProcessRequest(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var bearerToken = AuthenticationHelper.GetPrincipalBearerToken();
            // A blank or missing token leaves any existing Authorization header untouched;
            // otherwise that header is replaced with a Bearer value.
            if (!string.IsNullOrWhiteSpace(bearerToken))
            {
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", bearerToken);
            }

            IEnumerable<string> usernames;
            // The username header is added only when an HTTP context with a user identity exists
            // and the request has no such header yet, so a value already on the request wins;
            // TryAddWithoutValidation skips format checks on the added value.
            if (HttpContext.Current != null && HttpContext.Current.User != null && HttpContext.Current.User.Identity != null
                && !request.Headers.TryGetValues("x-vconnect-username", out usernames))
            {
                request.Headers.TryAddWithoutValidation("x-vconnect-username", HttpContext.Current.User.Identity.Name);
            }

            return request;
        }

		protected override HttpResponseMessage ProcessResponse(HttpResponseMessage response, CancellationToken cancellationToken)
		{
			return response;
		}

        protected override void Dispose(bool disposing)
		{
			// Guards against repeated disposal so base.Dispose runs at most once per instance.
			if (!this.IsDisposed)
			{
				this.IsDisposed = true;
				base.Dispose(disposing);
			}
		}
    }
}
