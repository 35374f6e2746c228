using System;
using System.Net;
using System.Net.Http;
using System.Web.Http;

namespace SelbeLix.WAP.Billing.Api.Global
{
    /// <summary>
    /// Builds the exception a controller throws to refuse a request: the status code and an
    /// error body carrying the message (and the exception, when one is given).
    /// </summary>
    public static class Utility
    {
        public static HttpResponseException ThrowResponseException(HttpRequestMessage request, HttpStatusCode statusCode, string message, Exception exception = null)
        {
            var response = exception == null
                ? request.CreateErrorResponse(statusCode, message)
                : request.CreateErrorResponse(statusCode, message, exception);
            return new HttpResponseException(response);
        }
    }
}
