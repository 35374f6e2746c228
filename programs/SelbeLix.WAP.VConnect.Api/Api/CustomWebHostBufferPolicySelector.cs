/*
 * Replaces Web API's web-host buffering policy so that multipart/form-data request bodies are read
 * as a stream instead of first being buffered in memory. Every other request, and all responses,
 * keep the base behaviour.
 */
using System.Net.Http;
using System.Web;
using System.Web.Http.WebHost;

namespace SelbeLix.Api
{
    public class CustomWebHostBufferPolicySelector : WebHostBufferPolicySelector
    {
        public CustomWebHostBufferPolicySelector() : base()
        {
        }

        /// <summary>
        /// Disables input buffering for multipart form data
        /// </summary>
        public override bool UseBufferedInputStream(object hostContext)
        {
            // A host context that isn't an HttpContextBase gets the base decision below.
            HttpContextBase context = hostContext as HttpContextBase;

            if (context != null)
            {
                // Case-sensitive substring test: "multipart/form-data; boundary=x" matches, but
                // "Multipart/Form-Data" falls through to buffering.
                if (context.Request.ContentType != null && context.Request.ContentType.Contains("multipart/form-data"))
                {
                    return false;
                }
            }

            return base.UseBufferedInputStream(hostContext);
        }

        public override bool UseBufferedOutputStream(HttpResponseMessage response)
        {
            return base.UseBufferedOutputStream(response);
        }
    }
}
