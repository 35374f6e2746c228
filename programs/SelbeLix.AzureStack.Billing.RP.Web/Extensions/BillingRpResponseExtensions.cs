namespace SelbeLix.AzureStack.Billing.RP.Web.Extensions
{
    using System;
    using System.Net;
    using System.Net.Http;
    using System.Net.Http.Formatting;
    using Newtonsoft.Json.Serialization;

    /// <summary>
    /// Response and number helpers of the billing resource provider.
    /// </summary>
    internal static class BillingRpResponseExtensions
    {
        /// <summary>
        /// Writes the value as JSON with camel-cased property names, as ARM clients read resources.
        /// </summary>
        public static HttpResponseMessage CreateRpResponseCamelCased<T>(this HttpRequestMessage request, HttpStatusCode statusCode, T value)
        {
            var formatter = new JsonMediaTypeFormatter();
            formatter.SerializerSettings.ContractResolver = new CamelCasePropertyNamesContractResolver();
            return request.CreateResponse(statusCode, value, formatter);
        }

        /// <summary>
        /// Rounds to two decimal places, as amounts are shown.
        /// </summary>
        public static decimal ToFixed2(this decimal value)
        {
            return Math.Round(value, 2);
        }

        public static double ToFixed2(this double value)
        {
            return Math.Round(value, 2);
        }
    }
}
