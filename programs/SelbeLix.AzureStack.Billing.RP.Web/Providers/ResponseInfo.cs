/*
 * Carries a message and HTTP status code back from license provider operations.
 */
using System.Net;

namespace SelbeLix.AzureStack.Billing.RP.Web.Providers
{
    public class ResponseInfo
    {
        public string ResponseString { set; get; }

        public HttpStatusCode StatusCode { set; get; }
    }
}
