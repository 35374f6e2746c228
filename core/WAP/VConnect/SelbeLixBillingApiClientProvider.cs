/*
 * Validates the billing API endpoint and credentials once at construction, then waits to create
 * the admin and tenant billing clients until their properties are first read. Both clients share
 * the same parsed endpoint URI and credentials. Each is built at most once per provider instance,
 * and concurrent first reads wait on a single construction.
 */
using SelbeLix.WAP.Billing.ApiClient;
using System;
using System.Threading;

namespace SelbeLix.WAP.VConnect
{
    public class SelbeLixBillingApiClientProvider
    {
        public SelbeLixBillingApiClientProvider(string apiEndpoint, string apiUserName, string apiPassword)
        {
            if (string.IsNullOrEmpty(apiEndpoint) || string.IsNullOrEmpty(apiUserName) || string.IsNullOrEmpty(apiPassword))
            {
                throw new InvalidOperationException("Invalid SelbeLix Billing API configuration");
            }

            // Parsing here makes a malformed endpoint fail in the constructor rather than on first
            // client access.
            var apiUri = new Uri(apiEndpoint);
            this.selbeLixAdminClientLazy = new Lazy<SelbeLixBillingAdminClient>(() => new SelbeLixBillingAdminClient(apiUri, apiUserName, apiPassword), LazyThreadSafetyMode.ExecutionAndPublication);
            this.selbeLixTenantClientLazy = new Lazy<SelbeLixBillingTenantClient>(() => new SelbeLixBillingTenantClient(apiUri, apiUserName, apiPassword), LazyThreadSafetyMode.ExecutionAndPublication);
        }

        public SelbeLixBillingAdminClient SelbeLixAdminClient
        {
            get { return this.selbeLixAdminClientLazy.Value; }
        }

        public SelbeLixBillingTenantClient SelbeLixTenantClient
        {
            get { return this.selbeLixTenantClientLazy.Value; }
        }

        private readonly Lazy<SelbeLixBillingAdminClient> selbeLixAdminClientLazy;
        private readonly Lazy<SelbeLixBillingTenantClient> selbeLixTenantClientLazy;
    }
}
