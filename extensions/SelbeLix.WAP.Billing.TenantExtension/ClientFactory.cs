/*
 * Builds the billing and management REST clients once per process and hands out the same instances
 * through three read-only properties. The two portal-facing clients share one
 * BearerMessageProcessingHandler and the unified management service URI, so requests from both go
 * through that handler. The direct billing client instead targets the endpoint in app settings,
 * using the configured username and password.
 */
using SelbeLix.WAP.Billing.ApiClient;
using Microsoft.Azure.Portal.Configuration;
using Microsoft.WindowsAzure.Server.Management;
using System;
using System.Configuration;
using System.Net.Http;
using System.Threading;

namespace SelbeLix.WAP.Billing.TenantExtension
{
    public static class ClientFactory
    {
        /// <summary>
        /// All fields are read when the class is first touched. A missing endpoint setting makes
        /// new Uri(null) throw, which fails the whole type initializer.
        /// </summary>
        static readonly Uri tenantApiUri = new Uri(ConfigurationBase<AppManagementConfiguration>.Instance.RdfeUnifiedManagementServiceUri);
        static readonly Uri selbeLixRpApiUri = new Uri(ConfigurationManager.AppSettings["SelbeLixBilling.Endpoint"]);

        static readonly string selbeLixRpUsername = ConfigurationManager.AppSettings["SelbeLixBilling.Username"];
        internal static readonly string selbeLixRpPassword = ConfigurationManager.AppSettings["SelbeLixBilling.Password"];

        static readonly BearerMessageProcessingHandler messageHandler = new BearerMessageProcessingHandler(new WebRequestHandler());

        /// <summary>
        /// ExecutionAndPublication runs each factory at most once, even when several threads ask
        /// for the client at the same time.
        /// </summary>
        static readonly Lazy<SelbeLixBillingTenantClient> selbeLixRestClient = new Lazy<SelbeLixBillingTenantClient>(() => new SelbeLixBillingTenantClient(tenantApiUri, messageHandler), LazyThreadSafetyMode.ExecutionAndPublication);
        static readonly Lazy<SelbeLixBillingTenantClient> selbeLixDirectRestClient = new Lazy<SelbeLixBillingTenantClient>(() => new SelbeLixBillingTenantClient(selbeLixRpApiUri, selbeLixRpUsername, selbeLixRpPassword), LazyThreadSafetyMode.ExecutionAndPublication);
        static readonly Lazy<ManagementClient> tenantApiRestClient = new Lazy<ManagementClient>(() => new ManagementClient(tenantApiUri, messageHandler), LazyThreadSafetyMode.ExecutionAndPublication);

        public static SelbeLixBillingTenantClient SelbeLixBillingClient
        {
            get { return selbeLixRestClient.Value; }
        }

        public static SelbeLixBillingTenantClient SelbeLixBillingDirectClient
        {
            get { return selbeLixDirectRestClient.Value; }
        }

        public static ManagementClient TenantApiClient
        {
            get { return tenantApiRestClient.Value; }
        }
    }
}
