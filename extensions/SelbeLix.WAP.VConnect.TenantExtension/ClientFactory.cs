/*
 * Provides one lazily built SelbeLixTenantClient for the extension. The static constructor reads
 * the management service address from configuration and sets a handler factory that wraps a
 * WebRequestHandler in a BearerMessageProcessingHandler; the Lazy passes both to the client on the
 * first read of SelbeLixClient.
 */
using SelbeLix.WAP.VConnect.ApiClient;
using Microsoft.Azure.Portal.Configuration;
using System;
using System.Net.Http;

namespace SelbeLix.WAP.VConnect.TenantExtension
{
    /// <summary>
    /// One shared tenant API client for the whole extension, created on first use of
    /// SelbeLixClient.
    /// </summary>
    public static class ClientFactory
    {
        private static Uri tenantApiUri;
        private static MessageHandlerFactoryDelegate _messageHandlerFactory;

        /// <summary>
        /// The singleton selbelix client instance.
        /// </summary>
        private static Lazy<SelbeLixTenantClient> selbeLixTenantRestClient =
            new Lazy<SelbeLixTenantClient>(
                () => 
                    new SelbeLixTenantClient(
                        tenantApiUri,
                        _messageHandlerFactory));

        static ClientFactory()
        {
            // A missing or malformed configured address throws here, and the type then fails to
            // initialize.
            tenantApiUri = new System.Uri(ConfigurationBase<AppManagementConfiguration>.Instance.RdfeUnifiedManagementServiceUri);

            _messageHandlerFactory =
                () =>
                    new SelbeLix.TenantExtension.BearerMessageProcessingHandler(
                        new WebRequestHandler());
        }

        public static SelbeLixTenantClient SelbeLixClient
        {
            get
            {
                // Lazy's default mode is thread-safe, so concurrent first reads share a single
                // client.
                return selbeLixTenantRestClient.Value;
            }
        }

    }

}
