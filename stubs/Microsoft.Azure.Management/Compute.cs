// Stands in for Microsoft.Azure.Management.Compute (AutoRest): the virtual machines of the in-memory Resource
// Manager (those that template deployments or CreateOrUpdate put there) with their power state, and a VM size
// and image catalogue that holds only what ComputeCatalogue is given (the real one is Microsoft's).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Azure.Management.Compute.Models;
using Microsoft.Azure.Management.Resources;
using Microsoft.Rest;
using Microsoft.Rest.Azure;

namespace Microsoft.Azure.Management.Compute.Models
{
    public enum OperatingSystemTypes { Windows, Linux }
    public enum InstanceViewTypes { InstanceView }

    public class HardwareProfile { public string VmSize { get; set; } }
    public class ImageReference { public string Publisher { get; set; } public string Offer { get; set; } public string Sku { get; set; } public string Version { get; set; } }
    public class VirtualHardDisk { public string Uri { get; set; } }
    public class OSDisk { public string Name { get; set; } public OperatingSystemTypes? OsType { get; set; } public int? DiskSizeGB { get; set; } public VirtualHardDisk Vhd { get; set; } }
    public class DataDisk { public int Lun { get; set; } public string Name { get; set; } public int? DiskSizeGB { get; set; } public VirtualHardDisk Vhd { get; set; } }
    public class StorageProfile { public ImageReference ImageReference { get; set; } public OSDisk OsDisk { get; set; } public IList<DataDisk> DataDisks { get; set; } = new List<DataDisk>(); }
    public class NetworkInterfaceReference { public string Id { get; set; } public bool? Primary { get; set; } }
    public class NetworkProfile { public IList<NetworkInterfaceReference> NetworkInterfaces { get; set; } = new List<NetworkInterfaceReference>(); }
    public class InstanceViewStatus { public string Code { get; set; } public string Level { get; set; } public string DisplayStatus { get; set; } public DateTime? Time { get; set; } }
    public class VirtualMachineInstanceView { public IList<InstanceViewStatus> Statuses { get; set; } = new List<InstanceViewStatus>(); }

    public class VirtualMachine
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Location { get; set; }
        public IDictionary<string, string> Tags { get; set; }
        public HardwareProfile HardwareProfile { get; set; }
        public StorageProfile StorageProfile { get; set; }
        public NetworkProfile NetworkProfile { get; set; }
        public VirtualMachineInstanceView InstanceView { get; set; }
        public string ProvisioningState { get; set; }
    }

    public class OperationStatusResponse { public string Name { get; set; } public string Status { get; set; } public DateTime? StartTime { get; set; } public DateTime? EndTime { get; set; } }

    public class VirtualMachineSize
    {
        public string Name { get; set; }
        public int? NumberOfCores { get; set; }
        public int? OsDiskSizeInMB { get; set; }
        public int? ResourceDiskSizeInMB { get; set; }
        public int? MemoryInMB { get; set; }
        public int? MaxDataDiskCount { get; set; }
    }

    public class PurchasePlan { public string Publisher { get; set; } public string Name { get; set; } public string Product { get; set; } }
    public class OSDiskImage { public OperatingSystemTypes OperatingSystem { get; set; } }
    public class DataDiskImage { public int? Lun { get; set; } }
    public class VirtualMachineImageResource { public string Id { get; set; } public string Name { get; set; } public string Location { get; set; } public IDictionary<string, string> Tags { get; set; } }

    public class VirtualMachineImage : VirtualMachineImageResource
    {
        public PurchasePlan Plan { get; set; }
        public OSDiskImage OsDiskImage { get; set; }
        public IList<DataDiskImage> DataDiskImages { get; set; }
        internal string Publisher, Offer, Sku;
    }
}

namespace Microsoft.Azure.Management.Compute
{
    /// <summary>The VM sizes and images the stand-in knows, per location (empty until given).</summary>
    public static class ComputeCatalogue
    {
        internal static readonly List<(string Location, VirtualMachineSize Size)> Sizes = new List<(string, VirtualMachineSize)>();
        internal static readonly List<VirtualMachineImage> Images = new List<VirtualMachineImage>();

        public static void AddSize(string location, VirtualMachineSize size) { lock (Sizes) Sizes.Add((location, size)); }

        public static void AddImage(string location, string publisher, string offer, string sku, VirtualMachineImage image)
        {
            image.Location = location; image.Publisher = publisher; image.Offer = offer; image.Sku = sku;
            lock (Images) Images.Add(image);
        }
    }

    public class ComputeManagementClient : IDisposable
    {
        /// <summary>
        /// The credentials are never stored or read here, while the AutoRest client keeps them to
        /// authenticate every request and throws ArgumentNullException for null credentials.
        /// </summary>
        public ComputeManagementClient(ServiceClientCredentials credentials)
        {
            VirtualMachines = new VirtualMachinesOperations(this);
            VirtualMachineSizes = new VirtualMachineSizesOperations();
            VirtualMachineImages = new VirtualMachineImagesOperations();
        }

        public string SubscriptionId { get; set; }
        public VirtualMachinesOperations VirtualMachines { get; }
        public VirtualMachineSizesOperations VirtualMachineSizes { get; }
        public VirtualMachineImagesOperations VirtualMachineImages { get; }
        /// <summary>
        /// Disposing does nothing in this stub, whereas the AutoRest ServiceClient disposes the
        /// HttpClient it owns.
        /// </summary>
        public void Dispose() { }
    }

    public class VirtualMachinesOperations
    {
        private const string Type = "Microsoft.Compute/virtualMachines";
        private static readonly Dictionary<string, string> PowerStates = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly ComputeManagementClient client;

        internal VirtualMachinesOperations(ComputeManagementClient client) { this.client = client; }

        private ArmSubscription S => ArmSubscription.For(client.SubscriptionId);

        private VirtualMachine Read(Microsoft.Azure.Management.Resources.Models.GenericResourceExtended resource, bool withInstanceView)
        {
            var vm = ArmStore.Read<VirtualMachine>(resource);
            vm.ProvisioningState = resource.ProvisioningState;
            if (withInstanceView)
            {
                string state;
                lock (PowerStates) state = PowerStates.TryGetValue(resource.Id, out var p) ? p : "running";
                vm.InstanceView = new VirtualMachineInstanceView
                {
                    Statuses =
                    {
                        new InstanceViewStatus { Code = "ProvisioningState/" + resource.ProvisioningState?.ToLowerInvariant(), DisplayStatus = "Provisioning " + resource.ProvisioningState?.ToLowerInvariant() },
                        new InstanceViewStatus { Code = "PowerState/" + state, DisplayStatus = "VM " + state },
                    }
                };
            }
            return vm;
        }

        /// <summary>
        /// The cancellationToken is never read by any method of this stub, and each task is already
        /// complete when returned; the AutoRest client passes the token to the HTTP call, so
        /// cancelling can abort it.
        /// </summary>
        public Task<VirtualMachine> GetAsync(string resourceGroupName, string vmName, InstanceViewTypes? expand = null, CancellationToken cancellationToken = default(CancellationToken))
        {
            lock (S)
            {
                try { return Task.FromResult(Read(ArmStore.Find(S, resourceGroupName, Type, vmName), expand == InstanceViewTypes.InstanceView)); }
                catch (Hyak.Common.CloudException e) // this client's error is the AutoRest one
                {
                    throw new CloudException(e.Message) { Response = new HttpResponseMessageWrapper(new HttpResponseMessage(e.Response.StatusCode), null) };
                }
            }
        }

        public Task<IPage<VirtualMachine>> ListAsync(string resourceGroupName, CancellationToken cancellationToken = default(CancellationToken)) => List(resourceGroupName);
        public Task<IPage<VirtualMachine>> ListAllAsync(CancellationToken cancellationToken = default(CancellationToken)) => List(null);

        /// <summary>
        /// The whole list comes back as one page whose NextPageLink is always null, whereas the
        /// service can split a long list into pages reached through NextPageLink.
        /// </summary>
        private Task<IPage<VirtualMachine>> List(string group)
        {
            lock (S)
            {
                if (group != null) S.Group(group);
                var vms = S.Resources.Where(r => (group == null || string.Equals(r.Group, group, StringComparison.OrdinalIgnoreCase)) && string.Equals(r.Resource.Type, Type, StringComparison.OrdinalIgnoreCase))
                    .Select(r => Read(r.Resource, false)).ToList();
                return Task.FromResult<IPage<VirtualMachine>>(new VmPage(vms));
            }
        }

        /// <summary>Creates the VM or changes what the parameters give (e.g. the size) of an existing one.</summary>
        public Task<VirtualMachine> CreateOrUpdateAsync(string resourceGroupName, string vmName, VirtualMachine parameters, CancellationToken cancellationToken = default(CancellationToken))
        {
            lock (S)
            {
                VirtualMachine vm;
                try { vm = Read(ArmStore.Find(S, resourceGroupName, Type, vmName), false); }
                catch (Hyak.Common.CloudException) { vm = new VirtualMachine(); }
                vm.Location = parameters.Location ?? vm.Location;
                vm.Tags = parameters.Tags ?? vm.Tags;
                vm.HardwareProfile = parameters.HardwareProfile ?? vm.HardwareProfile;
                vm.StorageProfile = parameters.StorageProfile ?? vm.StorageProfile;
                vm.NetworkProfile = parameters.NetworkProfile ?? vm.NetworkProfile;
                vm.InstanceView = null;
                ArmStore.Write(S, resourceGroupName, Type, vmName, vm.Location, vm.Tags, vm);
                return Task.FromResult(Read(ArmStore.Find(S, resourceGroupName, Type, vmName), false));
            }
        }

        /// <summary>
        /// Every power operation, and the deletion, takes effect at once and reports Succeeded
        /// before returning. A VM that is not found surfaces here as the Hyak CloudException from
        /// ArmStore.Find, not as the Microsoft.Rest.Azure.CloudException the AutoRest client
        /// throws.
        /// </summary>
        private Task<AzureOperationResponse<OperationStatusResponse>> Power(string group, string vmName, string operation, string state)
        {
            lock (S)
            {
                var resource = ArmStore.Find(S, group, Type, vmName);
                var start = DateTime.UtcNow;
                if (state == null) S.Resources.RemoveAll(r => ReferenceEquals(r.Resource, resource));
                else lock (PowerStates) PowerStates[resource.Id] = state;
                return Task.FromResult(new AzureOperationResponse<OperationStatusResponse>
                {
                    Body = new OperationStatusResponse { Name = operation, Status = "Succeeded", StartTime = start, EndTime = DateTime.UtcNow },
                    Response = new HttpResponseMessage(HttpStatusCode.OK),
                    RequestId = Guid.NewGuid().ToString(),
                });
            }
        }

        /// <summary>
        /// The customHeaders are ignored, while the AutoRest client adds each entry as a header of
        /// the request.
        /// </summary>
        public Task<AzureOperationResponse<OperationStatusResponse>> StartWithHttpMessagesAsync(string resourceGroupName, string vmName, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken))
            => Power(resourceGroupName, vmName, "start", "running");
        public Task<AzureOperationResponse<OperationStatusResponse>> PowerOffWithHttpMessagesAsync(string resourceGroupName, string vmName, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken))
            => Power(resourceGroupName, vmName, "powerOff", "stopped");
        public Task<AzureOperationResponse<OperationStatusResponse>> RestartWithHttpMessagesAsync(string resourceGroupName, string vmName, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken))
            => Power(resourceGroupName, vmName, "restart", "running");
        /// <summary>
        /// Unlike the AutoRest Begin operation, which returns once the service has accepted the
        /// request, this one returns with the VM already marked deallocated.
        /// </summary>
        public Task<AzureOperationResponse<OperationStatusResponse>> BeginDeallocateWithHttpMessagesAsync(string resourceGroupName, string vmName, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken))
            => Power(resourceGroupName, vmName, "deallocate", "deallocated");
        public Task<AzureOperationResponse<OperationStatusResponse>> DeleteWithHttpMessagesAsync(string resourceGroupName, string vmName, Dictionary<string, List<string>> customHeaders = null, CancellationToken cancellationToken = default(CancellationToken))
            => Power(resourceGroupName, vmName, "delete", null);

        private sealed class VmPage : IPage<VirtualMachine>
        {
            private readonly List<VirtualMachine> items;
            public VmPage(List<VirtualMachine> items) { this.items = items; }
            public string NextPageLink => null;
            public IEnumerator<VirtualMachine> GetEnumerator() => items.GetEnumerator();
            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => items.GetEnumerator();
        }
    }

    public class VirtualMachineSizesOperations
    {
        public Task<IEnumerable<VirtualMachineSize>> ListAsync(string location, CancellationToken cancellationToken = default(CancellationToken))
        {
            lock (ComputeCatalogue.Sizes)
                return Task.FromResult<IEnumerable<VirtualMachineSize>>(ComputeCatalogue.Sizes.Where(s => string.Equals(s.Location, location, StringComparison.OrdinalIgnoreCase)).Select(s => s.Size).ToList());
        }
    }

    public class VirtualMachineImagesOperations
    {
        private static IEnumerable<VirtualMachineImage> Matching(string location, string publisher, string offer, string skus)
            => ComputeCatalogue.Images.Where(i => string.Equals(i.Location, location, StringComparison.OrdinalIgnoreCase)
                && string.Equals(i.Publisher, publisher, StringComparison.OrdinalIgnoreCase)
                && string.Equals(i.Offer, offer, StringComparison.OrdinalIgnoreCase)
                && string.Equals(i.Sku, skus, StringComparison.OrdinalIgnoreCase));

        public IList<VirtualMachineImageResource> List(string location, string publisherName, string offer, string skus)
        {
            lock (ComputeCatalogue.Images) return Matching(location, publisherName, offer, skus).Cast<VirtualMachineImageResource>().ToList();
        }

        public VirtualMachineImage Get(string location, string publisherName, string offer, string skus, string version)
        {
            lock (ComputeCatalogue.Images)
                return Matching(location, publisherName, offer, skus).FirstOrDefault(i => i.Name == version)
                    ?? throw new CloudException("Artifact: VMImage was not found.") { Response = new HttpResponseMessageWrapper(new HttpResponseMessage(HttpStatusCode.NotFound), null) };
        }
    }
}
