/*
 * Discovers the virtual machines of one vCenter cluster for a discovery job and records each one
 * as a discovered resource. Run passes the PlatformConnectionId property to RunAndUpdateDiscovery,
 * which loads the platform connection and continues only for VCenter connections.
 * PerformVMwareVMDiscovery then builds a vSphere client from that connection's settings, lists the
 * VMs in the configured cluster and, for each non-null VM, adds a DiscoveredResourceData through
 * the repository context. The data holds CPU, memory and disk sizes, per-disk details and the
 * compressed VM data. GetPowerState maps the vSphere power state to the stored runtime state.
 */
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.Api.Data.Discovery;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Discovery;
using SelbeLix.WAP.VConnect.Public.Contracts.Extensions;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using Newtonsoft.Json;
using System;
using System.Linq;
using Vim25Api;
using Constants = SelbeLix.WAP.Common.VConnect.Constants;
using VirtualMachine = SimpleClient.VMInfo;
using VSphereClient = SimpleClient.VSphereClient;

namespace SelbeLix.WAP.VConnect.Common.Operations
{
	public class DiscoverVCenterVMsOp : DiscoveryOperationBase
	{
		#region Constructors

		public DiscoverVCenterVMsOp(IVConnectOpsProviderRepositoryFactory repository, JsonParameters inputParameters)
			: base(repository, inputParameters)
		{ }

		public DiscoverVCenterVMsOp(string scriptFileName, 
									VConnect.DataContracts.IRepository.IVConnectRepositoryFactory repository, 
									JsonParameters inputParameters)
			: base(repository, inputParameters)
		{ }

		#endregion Constructors

		#region Public Properties

		/// <summary>
		/// Must be set before Run is called, since Run reads it to pick the connection to discover.
		/// </summary>
		public int PlatformConnectionId { get; set; }

		public override string OpDescription
		{
			// Joins the class name and the job id, so job 42 gives "DiscoverVCenterVMsOp.42".
			get { return $"{typeof(DiscoverVCenterVMsOp).Name}.{DiscoveryJobId}"; }
		}

		#endregion Public Properties

		#region Public methods

		public override string Run(long discoveryJobId, IVConnectOpsProviderRepository context)
		{
			// The count is the number of non-null VMs added to the context, not the number the
			// client listed.
			var vmCount = RunAndUpdateDiscovery(discoveryJobId, PlatformConnectionId, context);
			
			return string.Format("Discovered {0} VMs in this vCenter.", vmCount);
		}

        public static int RunAndUpdateDiscovery(long discoveryJobId, 
													int platformConnectionId,
													IVConnectOpsProviderRepository context)
        {
			var platformConnection = context.GetPlatformConnection(platformConnectionId);

			// Only vCenter connections can be discovered here; any other connection type falls
			// through to the exception below, which names the type, the connection name and its
			// id.
			if (platformConnection.ConnectionType == ConnectionTypeEnum.VCenter)
			{
				return PerformVMwareVMDiscovery(discoveryJobId, platformConnectionId, context, platformConnection);
			}


			throw new Exception(string.Format("Incompatible ConnectionType: {0} for {1}. Connection: '{2}' ({3})",
											platformConnection.ConnectionType, typeof(DiscoverVCenterVMsOp).Name,
											platformConnection.ConnectionName, platformConnection.ConnectionId));
		}

		private static int PerformVMwareVMDiscovery(long discoveryJobId, 
											int platformConnectionId, 
											IVConnectOpsProviderRepository context, 
											IConnectionData platformConnection)
		{
			// URL, credentials, the SSO and certificate flags, datacenter and cluster all come
			// from the platform connection; the datacenter and cluster are also copied onto each
			// resource below.
			var vSphereData = new VSphereConnectionInfo(platformConnection);

			var client = new VSphereClient(
						vSphereData.Url,
						vSphereData.UserName,
						vSphereData.Password,
						vSphereData.IsNotDisableSSO,
						vSphereData.IsNotIgnoreCert,
						vSphereData.Datacenter,
						vSphereData.Cluster)
			{
				IsUseConnectionCache = true
			};

			// Lists VMs only in the cluster passed to the client, not the whole vCenter.
			var virtualMachines = client.GetVMsInCluster();

			var discoveredVMCount = 0;
			foreach (VirtualMachine vmInfo in virtualMachines)
			{
				// Null entries are skipped and not counted.
				if (vmInfo != null)
				{
					// Only runtime devices whose Type is exactly "HardDisk" count toward allocated
					// disk size and the per-disk JSON.
					var diskInfos = vmInfo.RuntimeDevices.Where(r => r.Type == "HardDisk").ToList();
					var totalAllocatedDiskMB = diskInfos.Sum(d => d.CapacityVirtualDiskBytes);
					// Config5 holds the Disk objects of those hard disks as an indented JSON list.
					var json = Newtonsoft.Json.JsonConvert.SerializeObject(diskInfos.Select(d => d.Disk).ToList(), Formatting.Indented);
					var serializedVMInfo = vmInfo.JsonSerializeAndCompress();
					// Config1 to Config5 pair with Config1Name to Config5Name. Sizes are in bytes
					// and are divided by 1024 twice, so 10,737,418,240 bytes is stored as "10240".
					// ResourceGroup and SourcePath use the folder name and fall back to the
					// resource pool name. SourceContainer interpolates the pool name, which gives
					// an empty string when it is null.
					var discoveredResource = new DiscoveredResourceData {
						DiscoveryJobId = discoveryJobId,
						ConfigState = ResourceConfigState.Active,
						DiscoveredDate = DateTime.UtcNow,
						PlatformConnectionId = platformConnectionId,//Unique Identifier for this connection
						ResourceName = vmInfo.VMName,
						RuntimeState = GetPowerState(vmInfo.RuntimePowerState),
						ResourceType = ResourceConfigType.VirtualMachine,
						ResourceSubType = vmInfo.GuestFamily,
						ResourceVersion = vmInfo.GuestFullName,
						Cluster = vSphereData.Cluster,
						Datacenter = vSphereData.Datacenter,
						Config1 = vmInfo.ConfigNumCpu.ToString(),
						Config2 = vmInfo.ConfigMemoryMB.ToString(),
						Config3 = (vmInfo.StorageBytes / 1024 / 1024).ToString(),
						Config4 = (totalAllocatedDiskMB / 1024 / 1024).ToString(),
						Config1Name = Constants.ManagedVirtualMachineDetailKeys.CpuCores,
						Config2Name = Constants.ManagedVirtualMachineDetailKeys.MemoryMB,
						Config3Name = Constants.ManagedVirtualMachineDetailKeys.DiskSizeMB,
						Config4Name = Constants.ManagedVirtualMachineDetailKeys.AllocatedDiskMB,
						Config5Name = Constants.ManagedVirtualMachineDetailKeys.DiskInfos,
						Config5 = json,
						ResourceGroup = vmInfo.ParentFolderName ?? vmInfo.ParentResourcePoolName,
						PlatformConnectionType = platformConnection.ConnectionType,
						SourceUniqueId = vmInfo.UniqueId,
						SourceContainer = $"{vmInfo.ParentResourcePoolName}",
						SourcePath = vmInfo.ParentFolderName ?? vmInfo.ParentResourcePoolName,
						ResourceData = serializedVMInfo,
					};
					context.AddDiscoveredResource(discoveredResource);
					discoveredVMCount++;
				}
			}

			return discoveredVMCount;
		}

		/// <summary>
		/// poweredOn maps to Running and suspended to Suspended. poweredOff and every other value
		/// map to Stopped.
		/// </summary>
		public static ResourceRuntimeState GetPowerState(VirtualMachinePowerState virtualMachinePowerState)
		{
			switch (virtualMachinePowerState)
			{
				case VirtualMachinePowerState.poweredOn:
					return ResourceRuntimeState.Running;
				case VirtualMachinePowerState.suspended:
					return ResourceRuntimeState.Suspended;
				case VirtualMachinePowerState.poweredOff:
				default:
					return ResourceRuntimeState.Stopped;
			}
		}

		#endregion Public methods
	}
}
