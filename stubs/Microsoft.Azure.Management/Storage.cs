// Stands in for Microsoft.Azure.Management.Storage (AutoRest): storage accounts with their keys and blob
// containers, kept as resources of the in-memory Resource Manager. (The data plane - blobs themselves - is the
// served Azure Storage library.)
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Azure.Management.Resources;
using Microsoft.Azure.Management.Storage.Models;
using Microsoft.Rest;
using Microsoft.Rest.Azure;

namespace Microsoft.Azure.Management.Storage.Models
{
    public enum AccessTier { Hot, Cool }
    public class Sku { public string Name { get; set; } public string Tier { get; set; } }
    public class Endpoints { public string Blob { get; set; } public string Queue { get; set; } public string Table { get; set; } public string File { get; set; } }

    public class StorageAccountCreateParameters
    {
        public Sku Sku { get; set; }
        public string Kind { get; set; }
        public string Location { get; set; }
        public IDictionary<string, string> Tags { get; set; }
        public AccessTier? AccessTier { get; set; }
    }

    public class StorageAccount
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Location { get; set; }
        public IDictionary<string, string> Tags { get; set; }
        public Sku Sku { get; set; }
        public string Kind { get; set; }
        public AccessTier? AccessTier { get; set; }
        public Endpoints PrimaryEndpoints { get; set; }
        public string ProvisioningState { get; set; }
        public DateTime? CreationTime { get; set; }
    }

    public class CheckNameAvailabilityResult { public bool? NameAvailable { get; set; } public string Reason { get; set; } public string Message { get; set; } }
    public class StorageAccountKey { public string KeyName { get; set; } public string Value { get; set; } public string Permissions { get; set; } }
    public class StorageAccountListKeysResult { public IList<StorageAccountKey> Keys { get; set; } = new List<StorageAccountKey>(); }
    public class BlobContainer { public string Id { get; set; } public string Name { get; set; } public string PublicAccess { get; set; } public DateTime? LastModifiedTime { get; set; } }
    public class ListContainerItem : BlobContainer { }
    public class ListContainerItems { public IList<ListContainerItem> Value { get; set; } = new List<ListContainerItem>(); }
}

namespace Microsoft.Azure.Management.Storage
{
    public class StorageManagementClient : IDisposable
    {
        /// <summary>
        /// The credentials argument is ignored here. The public client uses it to authenticate each
        /// HTTP request to Azure Resource Manager, but this stub only reads and writes the
        /// in-memory resource store and makes no network calls.
        /// </summary>
        public StorageManagementClient(ServiceClientCredentials credentials)
        {
            StorageAccounts = new StorageAccountsOperations(this);
            BlobContainers = new BlobContainersOperations(this);
        }

        public string SubscriptionId { get; set; }
        public StorageAccountsOperations StorageAccounts { get; }
        public BlobContainersOperations BlobContainers { get; }
        /// <summary>
        /// Dispose does nothing in this stub. The public client disposes its HTTP client and
        /// handlers here.
        /// </summary>
        public void Dispose() { }

        internal const string AccountType = "Microsoft.Storage/storageAccounts";
        internal const string ContainerType = "Microsoft.Storage/storageAccounts/blobServices/containers";
        internal ArmSubscription S => ArmSubscription.For(SubscriptionId);

        internal static CloudException NotFound(string message)
            => new CloudException(message) { Response = new HttpResponseMessageWrapper(new HttpResponseMessage(HttpStatusCode.NotFound), message) };

        internal StorageAccount Account(string group, string name)
        {
            try { return ArmStore.Read<StorageAccount>(ArmStore.Find(S, group, AccountType, name)); }
            catch (Hyak.Common.CloudException) { throw NotFound("The storage account " + name + " was not found."); }
        }
    }

    public class StorageAccountsOperations
    {
        private static readonly Dictionary<string, List<StorageAccountKey>> Keys = new Dictionary<string, List<StorageAccountKey>>(StringComparer.OrdinalIgnoreCase);
        private readonly StorageManagementClient client;
        internal StorageAccountsOperations(StorageManagementClient client) { this.client = client; }

        /// <summary>A name is available when it is 3-24 lower-case letters or digits and no account of this stand-in has it.</summary>
        public Task<CheckNameAvailabilityResult> CheckNameAvailabilityAsync(string name, CancellationToken cancellationToken = default(CancellationToken))
        {
            lock (client.S)
            {
                if (string.IsNullOrEmpty(name) || name.Length < 3 || name.Length > 24 || !name.All(c => char.IsDigit(c) || (c >= 'a' && c <= 'z')))
                    return Task.FromResult(new CheckNameAvailabilityResult { NameAvailable = false, Reason = "AccountNameInvalid", Message = name + " is not a valid storage account name." });
                // Only accounts in this subscription's in-memory store count as taken. The real
                // service checks the name against every storage account in Azure, because storage
                // account names are unique across all of Azure.
                var taken = client.S.Resources.Any(r => r.Resource.Type == StorageManagementClient.AccountType && string.Equals(r.Resource.Name, name, StringComparison.OrdinalIgnoreCase));
                return Task.FromResult(new CheckNameAvailabilityResult { NameAvailable = !taken, Reason = taken ? "AlreadyExists" : null, Message = taken ? "The storage account named " + name + " is already taken." : null });
            }
        }

        public Task<StorageAccount> CreateAsync(string resourceGroupName, string accountName, StorageAccountCreateParameters parameters, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Nothing checks the name before writing, so an invalid or taken name is stored as
            // given, unlike the real service, which rejects it. The account is also finished at
            // once with provisioning state Succeeded instead of being created by a long-running
            // operation, and the cancellation token is ignored.
            lock (client.S)
            {
                var account = new StorageAccount
                {
                    Location = parameters.Location,
                    Tags = parameters.Tags,
                    Sku = parameters.Sku,
                    Kind = parameters.Kind,
                    AccessTier = parameters.AccessTier,
                    ProvisioningState = "Succeeded",
                    CreationTime = DateTime.UtcNow,
                    PrimaryEndpoints = new Endpoints
                    {
                        Blob = "https://" + accountName + ".blob.core.windows.net/",
                        Queue = "https://" + accountName + ".queue.core.windows.net/",
                        Table = "https://" + accountName + ".table.core.windows.net/",
                        File = "https://" + accountName + ".file.core.windows.net/",
                    },
                };
                var resource = ArmStore.Write(client.S, resourceGroupName, StorageManagementClient.AccountType, accountName, parameters.Location, parameters.Tags, account);
                lock (Keys)
                {
                    if (!Keys.ContainsKey(resource.Id))
                        Keys[resource.Id] = new[] { "key1", "key2" }.Select(k => new StorageAccountKey { KeyName = k, Value = NewKey(), Permissions = "Full" }).ToList();
                }
                return Task.FromResult(client.Account(resourceGroupName, accountName));
            }
        }

        private static string NewKey()
        {
            var bytes = new byte[64];
            using (var rng = RandomNumberGenerator.Create()) rng.GetBytes(bytes);
            return Convert.ToBase64String(bytes);
        }

        public Task<StorageAccount> GetPropertiesAsync(string resourceGroupName, string accountName, CancellationToken cancellationToken = default(CancellationToken))
        {
            lock (client.S) return Task.FromResult(client.Account(resourceGroupName, accountName));
        }

        public Task<IPage<StorageAccount>> ListByResourceGroupAsync(string resourceGroupName, CancellationToken cancellationToken = default(CancellationToken))
        {
            lock (client.S)
            {
                client.S.Group(resourceGroupName);
                var accounts = client.S.Resources.Where(r => string.Equals(r.Group, resourceGroupName, StringComparison.OrdinalIgnoreCase) && r.Resource.Type == StorageManagementClient.AccountType)
                    .Select(r => ArmStore.Read<StorageAccount>(r.Resource)).ToList();
                // The result is always a single page whose next-page link is null. Callers
                // therefore never see the paging that the service can return for a large group.
                return Task.FromResult<IPage<StorageAccount>>(new Page<StorageAccount>(accounts));
            }
        }

        public Task<StorageAccountListKeysResult> ListKeysAsync(string resourceGroupName, string accountName, CancellationToken cancellationToken = default(CancellationToken))
        {
            lock (client.S)
            {
                var id = client.Account(resourceGroupName, accountName).Id;
                lock (Keys) return Task.FromResult(new StorageAccountListKeysResult { Keys = Keys.TryGetValue(id, out var keys) ? keys.ToList() : new List<StorageAccountKey>() });
            }
        }

        private sealed class Page<T> : IPage<T>
        {
            private readonly List<T> items;
            public Page(List<T> items) { this.items = items; }
            public string NextPageLink => null;
            public IEnumerator<T> GetEnumerator() => items.GetEnumerator();
            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => items.GetEnumerator();
        }
    }

    public class BlobContainersOperations
    {
        private readonly StorageManagementClient client;
        internal BlobContainersOperations(StorageManagementClient client) { this.client = client; }

        private IEnumerable<Microsoft.Azure.Management.Resources.Models.GenericResourceExtended> Containers(string group, string account)
            => client.S.Resources.Where(r => string.Equals(r.Group, group, StringComparison.OrdinalIgnoreCase) && r.Resource.Type == StorageManagementClient.ContainerType
                && r.Resource.Name.StartsWith(account + "/default/", StringComparison.OrdinalIgnoreCase)).Select(r => r.Resource);

        private static BlobContainer Read(Microsoft.Azure.Management.Resources.Models.GenericResourceExtended r)
        {
            var c = ArmStore.Read<BlobContainer>(r);
            c.Name = r.Name.Substring(r.Name.LastIndexOf('/') + 1);
            return c;
        }

        public Task<ListContainerItems> ListAsync(string resourceGroupName, string accountName, CancellationToken cancellationToken = default(CancellationToken))
        {
            lock (client.S)
            {
                client.Account(resourceGroupName, accountName);
                var items = Containers(resourceGroupName, accountName).Select(r => { var c = Read(r); return new ListContainerItem { Id = c.Id, Name = c.Name, PublicAccess = c.PublicAccess, LastModifiedTime = c.LastModifiedTime }; }).ToList();
                return Task.FromResult(new ListContainerItems { Value = items });
            }
        }

        public Task<BlobContainer> GetAsync(string resourceGroupName, string accountName, string containerName, CancellationToken cancellationToken = default(CancellationToken))
        {
            lock (client.S)
            {
                client.Account(resourceGroupName, accountName);
                var found = Containers(resourceGroupName, accountName).FirstOrDefault(r => r.Name.EndsWith("/" + containerName, StringComparison.OrdinalIgnoreCase))
                    ?? throw StorageManagementClient.NotFound("The specified container " + containerName + " does not exist.");
                return Task.FromResult(Read(found));
            }
        }

        public Task<BlobContainer> CreateAsync(string resourceGroupName, string accountName, string containerName, CancellationToken cancellationToken = default(CancellationToken))
        {
            lock (client.S)
            {
                var account = client.Account(resourceGroupName, accountName);
                var name = accountName + "/default/" + containerName;
                ArmStore.Write(client.S, resourceGroupName, StorageManagementClient.ContainerType, name, account.Location, null, new BlobContainer { PublicAccess = "None", LastModifiedTime = DateTime.UtcNow });
                return Task.FromResult(Read(ArmStore.Find(client.S, resourceGroupName, StorageManagementClient.ContainerType, name)));
            }
        }
    }
}
