// Stands in for Microsoft.Azure.Management.Network (Hyak): virtual networks, network interfaces, public IP
// addresses and network security groups, kept as resources of the in-memory Resource Manager.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Azure.Management.Network.Models;
using Microsoft.Azure.Management.Resources;

namespace Microsoft.Azure.Management.Network.Models
{
    public class ResourceId { public string Id { get; set; } }
    public class AddressSpace { public IList<string> AddressPrefixes { get; set; } = new List<string>(); }
    public class Subnet : ResourceId { public string Name { get; set; } public string AddressPrefix { get; set; } public string ProvisioningState { get; set; } }

    public abstract class NetworkResource : ResourceId
    {
        public string Name { get; set; }
        public string Location { get; set; }
        public string Type { get; set; }
        public IDictionary<string, string> Tags { get; set; }
        public string ProvisioningState { get; set; }
    }

    public class VirtualNetwork : NetworkResource
    {
        public AddressSpace AddressSpace { get; set; }
        public IList<Subnet> Subnets { get; set; } = new List<Subnet>();
    }

    public class NetworkInterfaceIpConfiguration : ResourceId
    {
        public string Name { get; set; }
        public string PrivateIpAddress { get; set; }
        public string PrivateIpAllocationMethod { get; set; }
        public ResourceId PublicIpAddress { get; set; }
        public ResourceId Subnet { get; set; }
    }

    public class NetworkInterface : NetworkResource { public IList<NetworkInterfaceIpConfiguration> IpConfigurations { get; set; } = new List<NetworkInterfaceIpConfiguration>(); }
    public class PublicIpAddress : NetworkResource { public string IpAddress { get; set; } public string PublicIpAllocationMethod { get; set; } }

    public class SecurityRule : ResourceId
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string Protocol { get; set; }
        public string SourcePortRange { get; set; }
        public string DestinationPortRange { get; set; }
        public string SourceAddressPrefix { get; set; }
        public string DestinationAddressPrefix { get; set; }
        public string Access { get; set; }
        public int Priority { get; set; }
        public string Direction { get; set; }
    }

    public class NetworkSecurityGroup : NetworkResource
    {
        public string ResourceGuid { get; set; }
        public IList<SecurityRule> SecurityRules { get; set; } = new List<SecurityRule>();
    }

    public class AzureAsyncOperationResponse : AzureOperationResponse { public string Status { get; set; } }
    public class VirtualNetworkGetResponse : AzureOperationResponse { public VirtualNetwork VirtualNetwork { get; set; } }
    public class VirtualNetworkListResponse : AzureOperationResponse { public IList<VirtualNetwork> VirtualNetworks { get; set; } = new List<VirtualNetwork>(); }
    public class NetworkInterfaceGetResponse : AzureOperationResponse { public NetworkInterface NetworkInterface { get; set; } }
    public class PublicIpAddressGetResponse : AzureOperationResponse { public PublicIpAddress PublicIpAddress { get; set; } }
    public class NetworkSecurityGroupGetResponse : AzureOperationResponse { public NetworkSecurityGroup NetworkSecurityGroup { get; set; } }
    public class NetworkSecurityGroupListResponse : AzureOperationResponse { public IList<NetworkSecurityGroup> NetworkSecurityGroups { get; set; } = new List<NetworkSecurityGroup>(); }
}

namespace Microsoft.Azure.Management.Network
{
    public class NetworkResourceProviderClient : IDisposable
    {
        /// <summary>
        /// Only the SubscriptionId is taken from the credentials; the Hyak client also uses them to
        /// authenticate each request.
        /// </summary>
        public NetworkResourceProviderClient(SubscriptionCloudCredentials credentials)
        {
            var s = ArmSubscription.For(credentials.SubscriptionId);
            VirtualNetworks = new VirtualNetworkOperations(s);
            NetworkInterfaces = new NetworkInterfaceOperations(s);
            PublicIpAddresses = new PublicIpAddressOperations(s);
            NetworkSecurityGroups = new NetworkSecurityGroupOperations(s);
        }

        public VirtualNetworkOperations VirtualNetworks { get; }
        public NetworkInterfaceOperations NetworkInterfaces { get; }
        public PublicIpAddressOperations PublicIpAddresses { get; }
        public NetworkSecurityGroupOperations NetworkSecurityGroups { get; }
        /// <summary>
        /// Dispose does nothing here, whereas the Hyak ServiceClient disposes its HttpClient.
        /// </summary>
        public void Dispose() { }
    }

    public abstract class NetworkOperations<T> where T : NetworkResource
    {
        private readonly ArmSubscription s;
        private readonly string type;
        internal NetworkOperations(ArmSubscription s, string type) { this.s = s; this.type = type; }

        /// <summary>
        /// StatusCode is always set to OK, whereas the Hyak client copies the status code of the
        /// actual HTTP response.
        /// </summary>
        internal TR Locked<TR>(Func<TR> work) where TR : AzureOperationResponse
        {
            lock (s) { var r = work(); r.StatusCode = HttpStatusCode.OK; return r; }
        }

        internal T GetOne(string group, string name) => ArmStore.Read<T>(ArmStore.Find(s, group, type, name));

        internal List<T> List(string group)
        {
            if (group != null) s.Group(group);
            return s.Resources.Where(r => (group == null || string.Equals(r.Group, group, StringComparison.OrdinalIgnoreCase))
                && string.Equals(r.Resource.Type, type, StringComparison.OrdinalIgnoreCase)).Select(r => ArmStore.Read<T>(r.Resource)).ToList();
        }

        internal AzureAsyncOperationResponse Put(string group, string name, T model)
        {
            ArmStore.Write(s, group, type, name, model.Location, model.Tags, model);
            return new AzureAsyncOperationResponse { Status = "Succeeded" };
        }

        internal AzureOperationResponse Remove(string group, string name)
        {
            var resource = ArmStore.Find(s, group, type, name);
            s.Resources.RemoveAll(r => ReferenceEquals(r.Resource, resource));
            return new AzureOperationResponse();
        }
    }

    public class VirtualNetworkOperations : NetworkOperations<VirtualNetwork>
    {
        internal VirtualNetworkOperations(ArmSubscription s) : base(s, "Microsoft.Network/virtualNetworks") { }

        public VirtualNetworkGetResponse Get(string resourceGroupName, string virtualNetworkName)
            => Locked(() => new VirtualNetworkGetResponse { VirtualNetwork = GetOne(resourceGroupName, virtualNetworkName) });
        public Task<VirtualNetworkGetResponse> GetAsync(string resourceGroupName, string virtualNetworkName, CancellationToken cancellationToken = default(CancellationToken))
            => Task.FromResult(Get(resourceGroupName, virtualNetworkName));
        public Task<VirtualNetworkListResponse> ListAsync(string resourceGroupName, CancellationToken cancellationToken = default(CancellationToken))
            => Task.FromResult(Locked(() => new VirtualNetworkListResponse { VirtualNetworks = List(resourceGroupName) }));
        public Task<VirtualNetworkListResponse> ListAllAsync(CancellationToken cancellationToken = default(CancellationToken))
            => Task.FromResult(Locked(() => new VirtualNetworkListResponse { VirtualNetworks = List(null) }));
        /// <summary>
        /// The resource is already stored and Status is already Succeeded when the task completes.
        /// The Hyak CreateOrUpdateAsync instead polls the long-running operation until the service
        /// reports a final status. The cancellationToken is never read.
        /// </summary>
        public Task<AzureAsyncOperationResponse> CreateOrUpdateAsync(string resourceGroupName, string virtualNetworkName, VirtualNetwork parameters, CancellationToken cancellationToken = default(CancellationToken))
            => Task.FromResult(Locked(() => Put(resourceGroupName, virtualNetworkName, parameters)));
        public Task<AzureOperationResponse> DeleteAsync(string resourceGroupName, string virtualNetworkName, CancellationToken cancellationToken = default(CancellationToken))
            => Task.FromResult(Locked(() => Remove(resourceGroupName, virtualNetworkName)));
    }

    public class NetworkInterfaceOperations : NetworkOperations<NetworkInterface>
    {
        internal NetworkInterfaceOperations(ArmSubscription s) : base(s, "Microsoft.Network/networkInterfaces") { }
        public Task<NetworkInterfaceGetResponse> GetAsync(string resourceGroupName, string networkInterfaceName, CancellationToken cancellationToken = default(CancellationToken))
            => Task.FromResult(Locked(() => new NetworkInterfaceGetResponse { NetworkInterface = GetOne(resourceGroupName, networkInterfaceName) }));
    }

    public class PublicIpAddressOperations : NetworkOperations<PublicIpAddress>
    {
        internal PublicIpAddressOperations(ArmSubscription s) : base(s, "Microsoft.Network/publicIPAddresses") { }
        public Task<PublicIpAddressGetResponse> GetAsync(string resourceGroupName, string publicIpAddressName, CancellationToken cancellationToken = default(CancellationToken))
            => Task.FromResult(Locked(() => new PublicIpAddressGetResponse { PublicIpAddress = GetOne(resourceGroupName, publicIpAddressName) }));
    }

    public class NetworkSecurityGroupOperations : NetworkOperations<NetworkSecurityGroup>
    {
        internal NetworkSecurityGroupOperations(ArmSubscription s) : base(s, "Microsoft.Network/networkSecurityGroups") { }

        public Task<NetworkSecurityGroupGetResponse> GetAsync(string resourceGroupName, string networkSecurityGroupName, CancellationToken cancellationToken = default(CancellationToken))
            => Task.FromResult(Locked(() => new NetworkSecurityGroupGetResponse { NetworkSecurityGroup = GetOne(resourceGroupName, networkSecurityGroupName) }));
        public Task<NetworkSecurityGroupListResponse> ListAllAsync(CancellationToken cancellationToken = default(CancellationToken))
            => Task.FromResult(Locked(() => new NetworkSecurityGroupListResponse { NetworkSecurityGroups = List(null) }));

        public Task<AzureAsyncOperationResponse> CreateOrUpdateAsync(string resourceGroupName, string networkSecurityGroupName, NetworkSecurityGroup parameters, CancellationToken cancellationToken = default(CancellationToken))
            => Task.FromResult(Locked(() =>
            {
                if (string.IsNullOrEmpty(parameters.ResourceGuid)) parameters.ResourceGuid = Guid.NewGuid().ToString();
                return Put(resourceGroupName, networkSecurityGroupName, parameters);
            }));
    }
}
