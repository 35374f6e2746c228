/*
 * Checks the VConnect API settings when the object is built, then waits to create one admin client
 * until it is first needed, and shares that client across threads.
 */
using SelbeLix.WAP.VConnect.ApiClient;
using System;
using System.Threading;

namespace SelbeLix.VConnect.Provider.VConnectProvider
{
    public class SelbeLixVConnectProvider
    {
        private readonly Lazy<SelbeLixAdminClient> _vconnectAdminClient;

        public SelbeLixVConnectProvider(string apiEndpoint, string apiUserName, string apiPassword)
        {
            {
                // If any setting is null or empty, construction fails at once instead of when the
                // client is first used.
                if (string.IsNullOrEmpty(apiEndpoint) || string.IsNullOrEmpty(apiUserName) || string.IsNullOrEmpty(apiPassword))
                {
                    throw new InvalidOperationException("VConnect Resource Provider settings are not found.");
                }

                // A malformed endpoint throws here, before the lazy factory is stored.
                var apiEndpointUri = new Uri(apiEndpoint);

                // With ExecutionAndPublication, the factory runs only once even when threads race,
                // and any exception it throws is cached and thrown again on later reads.
                _vconnectAdminClient = new Lazy<SelbeLixAdminClient>(() =>
                {
                    return new SelbeLixAdminClient(apiEndpointUri, apiUserName, apiPassword);
                }, LazyThreadSafetyMode.ExecutionAndPublication);
            }
        }

        public SelbeLixAdminClient VConnectAdminClient { get { return _vconnectAdminClient.Value; } }
    }
}
