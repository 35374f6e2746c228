namespace SelbeLix.AzureStack.Billing.RP.Web.Common
{
    using System;
    using System.Data.SqlClient;
    using System.Globalization;
    using System.Linq;
    using System.Net;
    using System.Net.Http;
    using SelbeLix.AzureStack.Billing.RP.Web.ErrorHandling;
    using SelbeLix.AzureStack.Billing.Resources.Service;
    using Microsoft.Azure.ResourceProvider.Common.Exceptions;

    /// <summary>
    /// Network utilities.
    /// </summary>
    internal static class NetworkUtilities
    {
        /// <summary>
        /// Make a uri from the uri template.
        /// </summary>
        /// <param name="template">The uri template.</param>
        /// <param name="subscriptionId">The subscription Id.</param>
        /// <param name="resourceId">The resource id.</param>
        /// <param name="request">The http request message.</param>
        /// <returns>The result uri.</returns>
        public static Uri GetSelfLinkUri(UriTemplate template, string subscriptionId, string resourceId, HttpRequestMessage request)
        {
            // A null here means the request had no Host header.
            Uri hostUri = GetNormalizedHostUri(request);
            // Position matters: subscriptionId binds to the first template variable and resourceId
            // to the second.
            return template.BindByPosition(hostUri, subscriptionId, resourceId);
        }

        /// <summary>
        /// Create master connection string.
        /// </summary>
        /// <param name="serverName">Server name.</param>
        /// <returns> The connection string of master connection.</returns>
        public static string CreateMasterConnectionString(string serverName)
        {
            // Uses Windows integrated security against the master database, so the service
            // account's own credentials are used and no password is set.
            var masterBuilder = new SqlConnectionStringBuilder
            {
                AsynchronousProcessing = true,
                DataSource = serverName,
                InitialCatalog = "master",
                IntegratedSecurity = true
            };

            return masterBuilder.ConnectionString;
        }

        /// <summary>
        /// Create database connection string
        /// </summary>
        /// <param name="serverName">Server name</param>
        /// <param name="databaseName">Database name</param>
        /// <param name="adminLogon">Admin login name</param>
        /// <returns>The connection string of the database connection</returns>
        public static string CreateDatabaseConnectionString(string serverName, string databaseName, string adminLogon)
        {
            // Signs in with the given admin logon and a shared password from resources rather than
            // a password per database.
            var databaseBuilder = new SqlConnectionStringBuilder
                                {
                                    AsynchronousProcessing = true,
                                    DataSource = serverName,
                                    InitialCatalog = databaseName,
                                    UserID = adminLogon,
                                    Password = Resources.DefaultPassword,
                                };

            return databaseBuilder.ConnectionString;
        }

        /// <summary>
        /// Gets the normalized host uri from request.
        /// </summary>
        /// <param name="request">The http request.</param>
        /// <returns>The normalized host uri.</returns>
        public static Uri GetNormalizedHostUri(HttpRequestMessage request)
        {
            // Keeps only the scheme from the request URI; the host comes from the Host header, so
            // links match the address the client actually used.
            Uri requestUri = request.RequestUri;
            string hostFromHeader = request.Headers.Host;
            // Returns null when there is no Host header; callers have to handle a null Uri.
            if (string.IsNullOrEmpty(hostFromHeader))
            {
                return null;
            }

            return new Uri(string.Format(CultureInfo.InvariantCulture, "{0}://{1}", requestUri.Scheme, hostFromHeader));
        }

        /// <summary>
        /// Obtain the value for the given header from the request.
        /// </summary>
        /// <param name="request">The request message.</param>
        /// <param name="headerName">The name of the header to be returned.</param>
        /// <returns>Returns the first string value of the request header.</returns>
        public static string GetRequestHeaderFirstValue(this HttpRequestMessage request, string headerName)
        {
            // Returns only the first value when a header is repeated, and null when the header is
            // absent.
            System.Collections.Generic.IEnumerable<string> tempValueOut;
            if (request.Headers.TryGetValues(headerName, out tempValueOut))
            {
                return tempValueOut.First();
            }

            return null;
        }

        /// <summary>
        /// Gets actual hostname of the server from hostname probably DNS alias
        /// </summary>
        /// <param name="serverName">Hostname given by user</param>
        /// <returns>Actual hostname of the server from the connection string</returns>
        internal static string GetListenerHostname(string serverName)
        {
            // Rejects blank names before any DNS lookup and reports them as a 400 Bad Request.
            if (string.IsNullOrWhiteSpace(serverName))
            {
                throw new ResourceProviderException(ErrorMessages.EmptyServerName, Constants.ErrorCodes.BadRequest, HttpStatusCode.BadRequest);
            }

            // Resolves through DNS, so this can block or throw when the name does not resolve.
            serverName = System.Net.Dns.GetHostEntry(serverName).HostName; // If there is alias for a DNS name
            // Keeps only the first label, so "sql01.corp.local" becomes "sql01".
            return serverName.Split('.')[0];
        }

        /// <summary>
        /// Remove password from the connection string
        /// </summary>
        /// <param name="connectionString">The connection string</param>
        /// <returns>The connection string without password</returns>
        internal static string RemovePasswordFromConnectionString(string connectionString)
        {
            // Empty or whitespace input gives an empty string instead of an exception from the
            // builder.
            if (string.IsNullOrWhiteSpace(connectionString))
            {
                return string.Empty;
            }

            // The builder parses the string, so malformed input throws here.
            var connectionStringWithoutPassword = new SqlConnectionStringBuilder(connectionString)
            {
                Password = string.Empty
            };

            return connectionStringWithoutPassword.ConnectionString;
        }
    }
}
