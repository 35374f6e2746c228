/*
 * Discovers the virtual machines reachable through an SPF VM cloud platform connection and records
 * each one as a discovered resource under a discovery job. Run delegates to RunAndUpdateDiscovery,
 * which loads the connection and rejects any connection type other than SpfVmCloud. DiscoverVMs
 * then builds an SPF client and walks every VM it returns. For each VM it derives disk size totals
 * and a runtime state, then adds one record through the repository context. The result is the
 * number of records added; on any failure the client is notified and the exception propagates
 * instead of a count.
 */
using SelbeLix.Operations.Common;
using SelbeLix.WAP.SpfClient;
using SelbeLix.WAP.SpfClient.Common;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.Api.Data.Discovery;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.DataContracts.SystemCenter;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Discovery;
using SelbeLix.WAP.VConnect.Public.Contracts.Extensions;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelbeLix.WAP.VConnect.Platforms.SpfVmCloud.Operations
{
    public class DiscoverSpfVMsOp : DiscoveryOperationBase
    {
        /// <summary>
        /// Run passes this value to RunAndUpdateDiscovery as the connection to discover.
        /// </summary>
        public int PlatformConnectionId { get; set; }

        public override string OpDescription => "DiscoverSpfVMsOp - " + DiscoveryJobId;

        public DiscoverSpfVMsOp(IVConnectOpsProviderRepositoryFactory repository, JsonParameters inputParameters)
            : base(repository, inputParameters) { }

        /// <summary>
        /// Casts the general repository factory to the ops provider factory interface; the cast
        /// throws InvalidCastException if the object does not implement it.
        /// </summary>
        public DiscoverSpfVMsOp(string scriptFileName, IVConnectRepositoryFactory repository, JsonParameters inputParameters)
            : base((IVConnectOpsProviderRepositoryFactory)repository, inputParameters)
        {
        }

        public override string Run(long discoveryJobId, IVConnectOpsProviderRepository context)
        {
            var vmCount = RunAndUpdateDiscovery(discoveryJobId, PlatformConnectionId, context);
            return $"Discovered: '{vmCount}' System Center VMs";
        }

        public static int RunAndUpdateDiscovery(long discoveryJobId, int platformConnectionId, IVConnectOpsProviderRepository context)
        {
            IConnectionData platformConnection = context.GetPlatformConnection(platformConnectionId);
            // Any other connection type throws, with the connection's name and id in the message.
            if (platformConnection.ConnectionType == ConnectionTypeEnum.SpfVmCloud)
            {
                return DiscoverVMs(discoveryJobId, platformConnectionId, context, platformConnection);
            }

            throw new Exception($"RunAndUpdateDiscovery: Platform Connection Type: '{platformConnection.ConnectionType}' Not Supported for Discovery by '{nameof (DiscoverSpfVMsOp)}'. Connection: '{platformConnection.ConnectionName} ({platformConnection.ConnectionId})'");
        }

        private static int DiscoverVMs(
            long discoveryJobId, int platformConnectionId,
            IVConnectOpsProviderRepository context, IConnectionData pc)
        {
            int vmCount = 0;
            // The client is built from the connection record the caller already loaded, so no
            // second lookup is made.
            ICASpfClient spfClient = SpfClientFactory.GetSpfClient(new SpfVmCloudConnection(pc));
            try
            {
                foreach (SpfVirtualMachine virtualMachine in spfClient.GetAllVirtualMachines())
                {
                    // The whole VM object is kept in compressed serialized form as the record's
                    // raw resource data.
                    byte[] array = virtualMachine.JsonSerializeAndCompress();
                    // Only runtime devices whose Type is exactly "VirtualDisk" (case-sensitive)
                    // feed the size totals and the disk info JSON.
                    List<VMRuntimeDeviceInfo> virtualDisks = virtualMachine.RuntimeDevices.Where(v => v.Type == "VirtualDisk").ToList();
                    List<Dictionary<string, string>> diskInfos = virtualDisks.Select(v => v.Information).ToList();
                    long totalDiskSizeGB = 0L;
                    long osDiskSizeGB = 0L;
                    string disksInfoJson = JsonConvert.SerializeObject(virtualDisks.Select(vd => new VirtualDiskInfo(vd)).ToList(), Formatting.Indented);
                    // Sizes are in GB. A disk with no "Size (GB)" value is skipped entirely,
                    // including its OsDiskSize. For example, disks {Size 40, OsDiskSize 40} and
                    // {Size 100} give a total of 140 and an OS size of 40. A value that is not an
                    // integer, such as "40.5", makes Convert.ToInt64 throw, which ends the whole
                    // discovery through the catch below.
                    foreach (Dictionary<string, string> dictionary in diskInfos)
                    {
                        string sizeValue;
                        dictionary.TryGetValue("Size (GB)", out sizeValue);
                        if (!string.IsNullOrEmpty(sizeValue))
                        {
                            totalDiskSizeGB += Convert.ToInt64(sizeValue);
                            string osDiskSizeValue;
                            dictionary.TryGetValue("OsDiskSize", out osDiskSizeValue);
                            if (!string.IsNullOrEmpty(osDiskSizeValue))
                            {
                                osDiskSizeGB += Convert.ToInt64(osDiskSizeValue);
                            }
                        }
                    }

                    // Each VM becomes one record. Names fall back in pairs: FullName to Name,
                    // CloudName to CloudId, TenantRoleName to TenantUserName, Location to
                    // OrganizationName. The container is cloud id and stamp id joined by a
                    // backslash. The five Config slots hold CPU cores, memory, OS and total disk
                    // sizes converted to MB by multiplying by 1024 (140 GB becomes "143360"), and
                    // the indented disk JSON.
                    DiscoveredResourceData resourceData = new DiscoveredResourceData()
                    {
                        DiscoveryJobId = discoveryJobId,
                        ConfigState = ResourceConfigState.Discovered,
                        DiscoveredDate = DateTime.UtcNow,
                        PlatformConnectionId = platformConnectionId,
                        
                        ResourceName = virtualMachine.FullName ?? virtualMachine.Name,
                        RuntimeState = GetSpfVmRuntimeState(virtualMachine.Status),
                        ResourceType = ResourceConfigType.VirtualMachine,
                        SourceUniqueId = virtualMachine.UniqueId,
                        SourceContainer = $"{virtualMachine.CloudId}\\{virtualMachine.StampId}",
                        SourcePath = $"{virtualMachine.SourcePath}",
                        ResourceData = array,
                        ResourceSubType = virtualMachine.OSType,
                        ResourceSku = (virtualMachine.VMTemplateId.HasValue ? $"VMTemplateId: {virtualMachine.VMTemplateId}" : null),
                        ResourceVersion = virtualMachine.OperatingSystem,
                        Cluster = virtualMachine.StampId.ToString(),
                        Datacenter = virtualMachine.CloudName ?? (virtualMachine.CloudId?.ToString()),
                        Config1Name = "CpuCores",
                        Config2Name = "MemoryMB",
                        Config3Name = "OSDiskSizeMB",
                        Config4Name = "TotalDiskSizeMB",
                        Config5Name = "DisksInfo",
                        Config1 = virtualMachine.CPUCount.ToString(),
                        Config2 = virtualMachine.Memory.ToString() ?? virtualMachine.MemoryAssignedMB.ToString(),
                        Config3 = (osDiskSizeGB * 1024L).ToString(),
                        Config4 = (totalDiskSizeGB * 1024L).ToString(),
                        Config5 = disksInfoJson,
                        ResourceGroup = virtualMachine.VMResourceGroup,
                        PlatformConnectionType = pc.ConnectionType,
                        TenantId = virtualMachine.TenantRoleName ?? virtualMachine.TenantUserName,
                        Location = virtualMachine.Location ?? virtualMachine.OrganizationName
                    };
                    // The count rises only after the record is added, so a failed add is not
                    // counted.
                    context.AddDiscoveredResource(resourceData);
                    ++vmCount;
                }
            }
            catch (Exception ex)
            {
                // The client is told of the failure first; the bare throw then rethrows the
                // original exception with its stack trace kept.
                spfClient.OnException(ex);
                throw;
            }
            return vmCount;
        }

        public static ResourceRuntimeState GetSpfVmRuntimeState(string spfVMStatus)
        {
            // Status text is lowercased first, so "PowerOff" and "poweroff" both map to Stopped,
            // and "paused" and "suspended" both map to Suspended.
            switch (spfVMStatus.ToLowerInvariant())
            {
                case "running":
                    return ResourceRuntimeState.Running;
                case "poweroff":
                case "stopped":
                    return ResourceRuntimeState.Stopped;
                case "paused":
                case "suspended":
                    return ResourceRuntimeState.Suspended;
                case "error":
                    return ResourceRuntimeState.Error;
                case "transitioning":
                    return ResourceRuntimeState.Transitioning;
                // Any status not listed, such as "creating", yields Unknown rather than an error.
                default:
                    return ResourceRuntimeState.Unknown;
            }
        }
    }
}
