using System;
using System.Net;

namespace SelbeLix.WAP.Billing.ApiClient
{
    /// <summary>
    /// A billing API answer the portal shows as an error with its HTTP status (e.g. a payment
    /// profile or user profile that does not exist: 404).
    /// </summary>
    public class PortalException : Exception
    {
        public HttpStatusCode StatusCode { get; }

        public PortalException(string message, HttpStatusCode statusCode) : base(message)
        {
            StatusCode = statusCode;
        }
    }
}
