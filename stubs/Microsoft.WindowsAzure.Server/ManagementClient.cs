// Stand-in for the Windows Azure Pack tenant API client (Microsoft.WindowsAzure.Server.Management.ManagementClient):
// answers from WapStore, the in-process stand-in for the service management store.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace Microsoft.WindowsAzure.Server.Management
{
    public class ManagementClient : IDisposable
    {
        public ManagementClient(Uri baseEndpoint, HttpMessageHandler handler)
        {
            BaseEndpoint = baseEndpoint;
            Handler = handler;
        }

        public Uri BaseEndpoint { get; private set; }
        public HttpMessageHandler Handler { get; private set; }

        /// <summary>The subscriptions the user administers or co-administers.</summary>
        public Task<List<Subscription>> ListSubscriptionsAsync(string userName)
        {
            return WapStore.Answer(() => WapStore.Subscriptions.Values.Where(s =>
                        string.Equals(s.AccountAdminLiveEmailId, userName, StringComparison.OrdinalIgnoreCase)
                        || s.CoAdminNames.Any(c => string.Equals(c, userName, StringComparison.OrdinalIgnoreCase)))
                    .Cast<Subscription>().ToList());
        }

        public void Dispose() { }
    }
}
