/*
 * Discovers the virtual machines visible to an Azure platform connection and records each one as a
 * discovered resource in the repository for a discovery job. Run delegates to the static
 * RunAndUpdateDiscovery, which loads the connection, rejects non-Azure types and hands off to
 * DiscoverVMs. That method builds an Arm helper from the connection's credentials, lists the
 * machines and parses each resource id for its resource group. It then fetches detailed info and
 * size data and writes one record per machine, returning the count written.
 */
using System;
using System.Text.RegularExpressions;
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.Api.Data.Discovery;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.Platforms.Azure.Operations;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Discovery;
using SelbeLix.WAP.VConnect.Public.Contracts.Extensions;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using Microsoft.Azure.Management.Compute.Models;
using static SelbeLix.WAP.VConnect.Public.Contracts.ResourceConfigType;
using static SelbeLix.WAP.VConnect.Public.Contracts.Provider.ResourceConfigState;

namespace SelbeLix.WAP.VConnect.Platforms.Azure.Operations
{
    public class DiscoverAzureVMsOp : DiscoveryOperationBase
    {
        /// <summary>
        /// Named groups split an ARM virtual machine id; for
        /// "/subscriptions/S1/resourceGroups/RG1/providers/Microsoft.Compute/virtualMachines/vm1"
        /// the resourceGroup group is "RG1". Matching is case-sensitive, so the segment names must
        /// appear exactly as written.
        /// </summary>
        private const string resourceIdRegEx =
            "/subscriptions/(?<subscriptionId>.+)/resourceGroups/(?<resourceGroup>.+)/providers/(?<provider>.+)/virtualMachines/(?<vmName>.+)";

        /// <summary>
        /// Contains the method Run() implementation.
        /// </summary>
        /// <param name="discoveryJobId"></param>
        /// <param name="platformConnectionId"></param>
        /// <param name="context"></param>
        /// <returns></returns>
        public static int RunAndUpdateDiscovery(long discoveryJobId, int platformConnectionId, IVConnectOpsProviderRepository context)
        {
            var pc = context.GetPlatformConnection(platformConnectionId);
            // Only Azure connections are handled; any other connection type throws with the type,
            // name and id in the message.
            if (pc.ConnectionType == ConnectionTypeEnum.Azure)
            {
                return DiscoverVMs(discoveryJobId, platformConnectionId, context, pc);
            }
            else
            {
                throw new Exception($"RunAndUpdateDiscovery: Platform Connection Type: '{pc.ConnectionType}' Not Supported for Discovery by '{typeof(DiscoverAzureVMsOp).Name}'. Connection: '{pc.ConnectionName} ({pc.ConnectionId})'");
            }
        }

        public int PlatformConnectionId { get; set; }
        /// <summary>
        /// Identifies the op by its discovery job id in descriptions.
        /// </summary>
        public override string OpDescription => $"{nameof(DiscoverAzureVMsOp)} - {DiscoveryJobId}";

        public DiscoverAzureVMsOp(IVConnectOpsProviderRepositoryFactory repository, JsonParameters inputParameters) : base(repository, inputParameters)
        {
        }

        public DiscoverAzureVMsOp(string scriptFileName, DataContracts.IRepository.IVConnectRepositoryFactory repository, JsonParameters inputParameters) : base((IVConnectOpsProviderRepositoryFactory)repository, inputParameters)
        {
        }

        public override string Run(long discoveryJobId, IVConnectOpsProviderRepository context)
        {
            // PlatformConnectionId must be set on this instance before Run, since it is the only
            // source of the connection passed down.
            int discoveredVms = RunAndUpdateDiscovery(discoveryJobId, PlatformConnectionId, context);

            return $"Discovered: '{discoveredVms}' Azure VMs";
        }


        private static int DiscoverVMs(long discoveryJobId, int platformConnectionId, IVConnectOpsProviderRepository context, IConnectionData pc)
        {
            var arm = CreateArmHelper(new AzureConnection(pc));

            var vms = arm.GetAllVirtualMachines().Result;

            int processedCount = 0;

            foreach (var vm in vms)
            {
                Match match = Regex.Match(vm.Id, resourceIdRegEx);
                // Ids that do not match the pattern are skipped and not counted, so the return
                // value can be lower than the number of listed machines.
                if (match.Success)
                {
                    var resourceGroup = match.Groups["resourceGroup"].Value;

                    // Each machine costs two more blocking calls, detailed info and then the size
                    // for its location and Config1 value, run one machine at a time.
                    VMInfoOut vmInfoOutput = arm.GetVirtualMachineInfoOut(resourceGroup, vm.Name).Result;

                    VirtualMachineSize vmSize =
                        arm.GetVmSize(vmInfoOutput.Location, vmInfoOutput.Config1).Result;

                    // The whole info object is stored compressed as the resource data, alongside
                    // the extracted fields below.
                    var data = vmInfoOutput.JsonSerializeAndCompress();
                    
                    var discoveredResource = new DiscoveredResourceData()
                    {
                        DiscoveryJobId = discoveryJobId,
                        ConfigState = Discovered,
                        DiscoveredDate = DateTime.UtcNow,
                        PlatformConnectionId = platformConnectionId,
                        ResourceName = vmInfoOutput.VMName,
                        RuntimeState = vmInfoOutput.RuntimePowerState,
                        ResourceType = ResourceConfigType.VirtualMachine,
                        SourceUniqueId = vmInfoOutput.UniqueId,
                        SourceContainer = resourceGroup,
                        SourcePath = vm.Id,
                        ResourceData = data,
                        ResourceSubType = vmInfoOutput.GuestFamily,
                        ResourceVersion = vmInfoOutput.GuestFullName,
                        ResourceSku = vmSize?.Name,
                        Config1Name = "CpuCores",
                        Config2Name = "MemoryMB",
                        Config3Name = "OSDiskSizeMB",
                        Config4Name = "NumDisks",
                        Config5Name = "TotalDiskSizeMB"
                    };

                    // When vmSize is null, Config1 to Config3 stay null, Config4 becomes "1" and
                    // Config5 becomes an empty string, because a nullable with no value formats as
                    // empty.
                    discoveredResource.Config1 = vmSize?.NumberOfCores.ToString();
                    discoveredResource.Config2 = vmSize?.MemoryInMB.ToString();
                    discoveredResource.Config3 = vmSize?.OsDiskSizeInMB.ToString();
                    discoveredResource.Config4 = (vmSize?.MaxDataDiskCount ?? 1).ToString();
                    // Prefers the resource disk size and falls back to the OS disk size; e.g. 8192
                    // and 30720 gives "8192", while null and 30720 gives "30720".
                    discoveredResource.Config5 = (vmSize?.ResourceDiskSizeInMB ?? vmSize?.OsDiskSizeInMB ?? null).ToString();

                    discoveredResource.ResourceGroup = resourceGroup;
                    discoveredResource.PlatformConnectionType = pc.ConnectionType;
                    // The subscription id from the info object is stored as the tenant id.
                    discoveredResource.TenantId = vmInfoOutput.SubscriptionId;

                    discoveredResource.Location = vmInfoOutput.Location;

                    // Write to Datastore
                    context.AddDiscoveredResource(discoveredResource);

                    processedCount++;
                }
            }

            return processedCount;
        }

        //call using the same credential as the connection.
        public static ArmHelper CreateArmHelper(AzureConnection connection) => new ArmHelper(connection.AADApplicationId, connection.AADApplicationPassword, connection.SubscriptionGuid, connection.AADSubscriptionTenantId, null, null, true);
    }
}
