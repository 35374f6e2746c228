using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SelbeLix.WAP.VConnect.DataContracts.DataDomain;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;

namespace SelbeLix.WAP.VConnect.Platforms.DataDomain
{
    /// <summary>
    /// A stored Data Domain connection (management URL and login) read from its platform connection.
    /// </summary>
    public class DataDomainConnection : DataDomainConnectionIn
    {
        public DataDomainConnection(IConnectionData data) : base(data) { }

        private DataDomainConnection() { }

        /// <summary>
        /// The Data Domain connection a tenant subscription is connected to, scoped to that subscription
        /// (its id and name only: read the stored connection for its address and login).
        /// </summary>
        public static explicit operator DataDomainConnection(SelbeLix.WAP.VConnect.DataContracts.SubscriptionConnectionInfo info)
        {
            return new DataDomainConnection { ConnectionId = info.ConnectionId, ConnectionName = info.ConnectionName, ScopeId = info.SubscriptionId };
        }

        public bool IsTenantConnection { get { return Scope == ConnectionScope.TenantSubscription; } }
    }

    /// <summary>
    /// Storage used by one tenant unit of a Data Domain appliance; the tenant unit is named after the subscription.
    /// </summary>
    public class DataDomainUsageDetail
    {
        public string TenantUnitName { get; set; }
        public string TenantUnitId { get; set; }
        public string TenantName { get; set; }
        public double TotalStorageSize { get; set; }
    }

    /// <summary>
    /// Talks to a Data Domain appliance's management REST endpoint with the connection's login.
    /// </summary>
    public class DataDomainManager
    {
        private readonly DataDomainConnection connection;

        public DataDomainManager(DataDomainConnection connection)
        {
            this.connection = connection;
        }

        public DataDomainConnection Connection { get { return connection; } }

        /// <summary>
        /// Reads the appliance's tenant units and returns the usage of those named after one of the given subscriptions.
        /// </summary>
        public async Task<List<DataDomainUsageDetail>> GetAllDataDomainUsages(List<string> subscriptionIds)
        {
            using (var client = new HttpClient { BaseAddress = new Uri(connection.ServerUrl.TrimEnd('/') + "/") })
            {
                var login = Convert.ToBase64String(Encoding.UTF8.GetBytes(connection.UserName + ":" + connection.Password));
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", login);
                var response = await client.GetAsync("tenant-units");
                response.EnsureSuccessStatusCode();
                var units = JsonConvert.DeserializeObject<List<DataDomainUsageDetail>>(await response.Content.ReadAsStringAsync()) ?? new List<DataDomainUsageDetail>();
                return units.Where(u => subscriptionIds.Contains(u.TenantUnitName)).ToList();
            }
        }

        /// <summary>
        /// Sends one request to the appliance's management endpoint with the connection's login (the body as JSON)
        /// and reads the answer as T; a refused login or a failed call throws.
        /// </summary>
        public async Task<T> Send<T>(HttpMethod method, string path, object body = null)
        {
            using (var client = new HttpClient { BaseAddress = new Uri(connection.ServerUrl.TrimEnd('/') + "/") })
            using (var request = new HttpRequestMessage(method, path))
            {
                var login = Convert.ToBase64String(Encoding.UTF8.GetBytes(connection.UserName + ":" + connection.Password));
                request.Headers.Authorization = new AuthenticationHeaderValue("Basic", login);
                if (body != null)
                    request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
                var response = await client.SendAsync(request);
                response.EnsureSuccessStatusCode();
                return JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync());
            }
        }
    }
}
