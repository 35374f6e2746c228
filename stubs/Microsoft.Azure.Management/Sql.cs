// Stands in for the Azure SQL management client (the inner SqlManagementClient of Microsoft.Azure.Management.Sql.Fluent):
// servers, firewall rules, elastic pools and databases, kept as resources of the in-memory Resource Manager. The
// served Sql.Fluent 1.38.1 would need the real Azure and takes other constructor and edition types.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Azure.Management.Resources;
using Microsoft.Azure.Management.Sql.Fluent.Models;
using Microsoft.Rest;
using Microsoft.Rest.Azure;

namespace Microsoft.Azure.Management.Sql.Fluent.Models
{
    public abstract class SqlResource { public string Id { get; set; } public string Name { get; set; } public string Location { get; set; } public string Type { get; set; } public IDictionary<string, string> Tags { get; set; } }

    public class ServerInner : SqlResource
    {
        public string AdministratorLogin { get; set; }
        public string AdministratorLoginPassword { get; set; }
        public string Version { get; set; }
        public string State { get; set; }
        public string FullyQualifiedDomainName { get; set; }
    }

    public class FirewallRuleInner : SqlResource { public string StartIpAddress { get; set; } public string EndIpAddress { get; set; } }
    public class ElasticPoolInner : SqlResource { public string Edition { get; set; } public int? Dtu { get; set; } public int? DatabaseDtuMin { get; set; } public int? DatabaseDtuMax { get; set; } public string State { get; set; } }
    public class DatabaseInner : SqlResource { public string Edition { get; set; } public string ElasticPoolName { get; set; } public string Status { get; set; } public DateTime? CreationDate { get; set; } }
}

namespace Microsoft.Azure.Management.Sql.Fluent
{
    public class SqlManagementClient : IDisposable
    {
        /// <summary>
        /// The credentials are ignored and nothing goes over the network. Each call looks up the
        /// shared in-memory subscription by SubscriptionId at that moment, so SubscriptionId must
        /// be set before the first call, and changing it switches stores.
        /// </summary>
        public SqlManagementClient(ServiceClientCredentials credentials)
        {
            Servers = new ServersOperations(this);
            FirewallRules = new ChildOperations<FirewallRuleInner>(this, "firewallRules");
            ElasticPools = new ElasticPoolsOperations(this);
            Databases = new ChildOperations<DatabaseInner>(this, "databases");
        }

        public string SubscriptionId { get; set; }
        public ServersOperations Servers { get; }
        public ChildOperations<FirewallRuleInner> FirewallRules { get; }
        public ElasticPoolsOperations ElasticPools { get; }
        public ChildOperations<DatabaseInner> Databases { get; }
        public void Dispose() { }

        internal const string ServerType = "Microsoft.Sql/servers";
        internal ArmSubscription S => ArmSubscription.For(SubscriptionId);

        internal T Read<T>(string group, string type, string name)
        {
            try { return ArmStore.Read<T>(ArmStore.Find(S, group, type, name)); }
            catch (Hyak.Common.CloudException) { throw new CloudException("The Resource '" + type + "/" + name + "' was not found.") { Response = new HttpResponseMessageWrapper(new HttpResponseMessage(HttpStatusCode.NotFound), null) }; }
        }

        internal T Write<T>(string group, string type, string name, SqlResource model)
        {
            ArmStore.Write(S, group, type, name, model.Location, model.Tags, model);
            return ArmStore.Read<T>(ArmStore.Find(S, group, type, name));
        }

        internal void Delete(string group, string type, string name)
        {
            var resource = ArmStore.Find(S, group, type, name);
            S.Resources.RemoveAll(r => r.Resource.Id == resource.Id || r.Resource.Id.StartsWith(resource.Id + "/", StringComparison.OrdinalIgnoreCase));
        }

        internal sealed class Page<T> : IPage<T>
        {
            private readonly List<T> items;
            public Page(List<T> items) { this.items = items; }
            /// <summary>
            /// Always null, because every list call returns all items in one page; the real service
            /// can split a list across pages.
            /// </summary>
            public string NextPageLink => null;
            public IEnumerator<T> GetEnumerator() => items.GetEnumerator();
            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => items.GetEnumerator();
        }
    }

    public class ServersOperations
    {
        private readonly SqlManagementClient c;
        internal ServersOperations(SqlManagementClient c) { this.c = c; }

        /// <summary>
        /// None of these operations read the cancellation token, and each one completes before its
        /// task is returned.
        /// </summary>
        public Task<ServerInner> GetAsync(string resourceGroupName, string serverName, CancellationToken cancellationToken = default(CancellationToken))
        {
            lock (c.S) return Task.FromResult(c.Read<ServerInner>(resourceGroupName, SqlManagementClient.ServerType, serverName));
        }

        /// <summary>Creates or changes a server; server names are unique across all subscriptions, as in Azure.</summary>
        public Task<ServerInner> CreateOrUpdateAsync(string resourceGroupName, string serverName, ServerInner parameters, CancellationToken cancellationToken = default(CancellationToken))
        {
            lock (c.S)
            {
                // State, domain name and a default version are set locally, so the server is Ready
                // within this call; the real create is a long-running operation on the service.
                parameters.FullyQualifiedDomainName = serverName.ToLowerInvariant() + ".database.windows.net";
                parameters.State = "Ready";
                parameters.Version = parameters.Version ?? "12.0";
                var written = c.Write<ServerInner>(resourceGroupName, SqlManagementClient.ServerType, serverName, parameters);
                written.AdministratorLoginPassword = null;
                return Task.FromResult(written);
            }
        }

        public Task DeleteAsync(string resourceGroupName, string serverName, CancellationToken cancellationToken = default(CancellationToken))
        {
            lock (c.S) c.Delete(resourceGroupName, SqlManagementClient.ServerType, serverName);
            return Task.FromResult(0);
        }

        public Task<IPage<ServerInner>> ListByResourceGroupAsync(string resourceGroupName, CancellationToken cancellationToken = default(CancellationToken))
        {
            lock (c.S)
            {
                c.S.Group(resourceGroupName);
                var servers = c.S.Resources.Where(r => string.Equals(r.Group, resourceGroupName, StringComparison.OrdinalIgnoreCase) && r.Resource.Type == SqlManagementClient.ServerType)
                    .Select(r => ArmStore.Read<ServerInner>(r.Resource)).ToList();
                return Task.FromResult<IPage<ServerInner>>(new SqlManagementClient.Page<ServerInner>(servers));
            }
        }
    }

    /// <summary>The firewall rules, elastic pools or databases of a server.</summary>
    public class ChildOperations<T> where T : SqlResource
    {
        private readonly SqlManagementClient c;
        private readonly string type;
        internal ChildOperations(SqlManagementClient c, string kind) { this.c = c; type = SqlManagementClient.ServerType + "/" + kind; }

        private ServerInner Server(string group, string server) => c.Read<ServerInner>(group, SqlManagementClient.ServerType, server);

        public Task<T> CreateOrUpdateAsync(string resourceGroupName, string serverName, string name, T parameters, CancellationToken cancellationToken = default(CancellationToken))
        {
            lock (c.S)
            {
                var server = Server(resourceGroupName, serverName);
                parameters.Location = parameters.Location ?? server.Location;
                if (parameters is DatabaseInner db)
                {
                    if (!string.IsNullOrEmpty(db.ElasticPoolName)) c.Read<ElasticPoolInner>(resourceGroupName, SqlManagementClient.ServerType + "/elasticPools", serverName + "/" + db.ElasticPoolName);
                    db.Status = "Online";
                    db.CreationDate = db.CreationDate ?? DateTime.UtcNow;
                }
                if (parameters is ElasticPoolInner pool) pool.State = "Ready";
                var written = c.Write<T>(resourceGroupName, type, serverName + "/" + name, parameters);
                written.Name = name;
                return Task.FromResult(written);
            }
        }

        public Task DeleteAsync(string resourceGroupName, string serverName, string name, CancellationToken cancellationToken = default(CancellationToken))
        {
            lock (c.S) { Server(resourceGroupName, serverName); c.Delete(resourceGroupName, type, serverName + "/" + name); }
            return Task.FromResult(0);
        }

        public Task<IEnumerable<T>> ListByServerAsync(string resourceGroupName, string serverName, CancellationToken cancellationToken = default(CancellationToken))
        {
            lock (c.S)
            {
                Server(resourceGroupName, serverName);
                var items = c.S.Resources.Where(r => string.Equals(r.Group, resourceGroupName, StringComparison.OrdinalIgnoreCase) && r.Resource.Type == type && r.Resource.Name.StartsWith(serverName + "/", StringComparison.OrdinalIgnoreCase))
                    .Select(r => { var item = ArmStore.Read<T>(r.Resource); item.Name = r.Resource.Name.Substring(serverName.Length + 1); return item; }).ToList();
                return Task.FromResult<IEnumerable<T>>(items);
            }
        }
    }

    public class ElasticPoolsOperations : ChildOperations<ElasticPoolInner>
    {
        internal ElasticPoolsOperations(SqlManagementClient c) : base(c, "elasticPools") { }

        public Task<ElasticPoolInner> CreateOrUpdateAsync(string resourceGroupName, string serverName, string elasticPoolName, ElasticPoolInner parameters, CancellationToken cancellationToken = default(CancellationToken))
            => base.CreateOrUpdateAsync(resourceGroupName, serverName, elasticPoolName, parameters, cancellationToken);

        public Task DeleteAsync(string resourceGroupName, string serverName, string elasticPoolName, CancellationToken cancellationToken = default(CancellationToken))
            => base.DeleteAsync(resourceGroupName, serverName, elasticPoolName, cancellationToken);
    }
}
