using System;
using System.Linq;
using System.Net.Http;

using Microsoft.WindowsAzure.ResourceStack.Common.EventSources;

namespace SelbeLix.AzureStack.Billing.RP.Web
{
    /// <summary>
    /// Defines the HTTP request extensions for the Billing RP.
    /// </summary>
    public static class BillingRpExtensions
    {
        /// <summary>
        /// Gets the value of the specified query parameter from the request query string.
        /// </summary>
        /// <param name="request">The HTTP request message to process.</param>
        /// <param name="key">The query string key name.</param>
        /// <returns>If the query string contains the specified key, the query parameter value, otherwise null.</returns>
        public static string GetQueryParam(this HttpRequestMessage request, string key)
        {
            var queryStrings = request.GetQueryNameValuePairs();
            if (queryStrings == null) { return null; }

            // Keys are compared ignoring case, and the first match wins when a key appears more
            // than once.
            var match = queryStrings.FirstOrDefault(kv => string.Compare(kv.Key, key, StringComparison.OrdinalIgnoreCase) == 0);
            // A missing key gives a default pair whose Value is null, so a missing key and an
            // empty value both return null.
            if (string.IsNullOrEmpty(match.Value)) { return null; }

            return match.Value;
        }
    }
}
