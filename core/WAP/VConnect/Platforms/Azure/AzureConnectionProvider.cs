/*
 * Manages the Azure VMs of one connection. A VM is deployed or deleted by handing the coded
 * templates the tenant's resource group name, built from the subscription id and connection name.
 * Reads, power actions and disk changes go straight to ARM through ArmHelper, which is built from
 * the connection's AAD credentials. Resource group listing, deletion and single-resource deletion
 * also go through ArmHelper. Deletion on a shared Azure subscription is allowed only for groups
 * carrying the tenant tag.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelbeLix.Operations.Common;
using SelbeLix.Operations.Persistence.Sql;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.Extensions;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.DataContracts.Azure;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.Platforms.Azure.CodedOperationTemplates;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using SelbeLix.WAP.VConnect.Public.Contracts.VSphere;

namespace SelbeLix.WAP.VConnect.Platforms.Azure
{
    /// <summary>
    /// The Azure VM manager of one connection: creates and deletes VMs through the Azure coded
    /// templates in the tenant's resource group, reads, powers and lists them through ARM.
    /// </summary>
    public class AzureConnectionProvider : PlatformVMConnectionProviderBase
    {
        /// <summary>The compute instance group Azure VM sizes are stored under.</summary>
        public const string AzureComputeInstanceGroup = "Microsoft.Azure.ComputeMgmt.VMHardwareModel";

        /// <summary>
        /// Typed view of the connection data, read for ConnectionName and DefaultLocation.
        /// </summary>
        private readonly AzureConnection _connection;

        /// <summary>
        /// Created once in the constructor and shared by every ARM call this provider makes.
        /// </summary>
        public ArmHelper ArmHelper { get; }

        public AzureConnectionProvider(IConnectionData connectionData, IVConnectRepositoryFactory vConnectRepoFactory,
            IOperationsDBContextFactory operationsDBFactory, bool useCache)
            : base(connectionData, vConnectRepoFactory, operationsDBFactory, useCache)
        {
            _connection = new AzureConnection(connectionData);
            ArmHelper = CreateArmHelper(connectionData);
        }

        /// <summary>
        /// Reuses the data when it already is an AzureConnection, and wraps it otherwise. The ARM
        /// helper takes the application id, application password, subscription GUID and tenant id,
        /// in that order.
        /// </summary>
        public static ArmHelper CreateArmHelper(IConnectionData connectionData)
        {
            var c = connectionData as AzureConnection ?? new AzureConnection(connectionData);
            return new ArmHelper(c.AADApplicationId, c.AADApplicationPassword, c.SubscriptionGuid, c.AADSubscriptionTenantId);
        }

        /// <summary>The tenant's resource group on this connection: subscription id and connection name, without spaces.</summary>
        public string GetTenantResourceGroupName(string subscriptionId)
        {
            // The subscription id and connection name are joined with a space, then every space is
            // removed. For example, "abc-123" and "My Conn" become "abc-123MyConn". Two different
            // pairs can therefore produce the same name.
            return (subscriptionId + " " + _connection.ConnectionName).Replace(" ", string.Empty);
        }

        protected override BaseOperationTemplate NewDeployTemplate(IVMConfigData v, string userName, string templates, bool isOperationsTemplateJson)
        {
            // Requires VMTemplateId to be set, because .Value is read. A null ResourceGroupId is
            // passed as 0. The two calls differ only in the trailing true passed when templates
            // holds operations-template JSON rather than a directory.
            string rg = GetTenantResourceGroupName(v.SubscriptionId);
            return isOperationsTemplateJson
                ? new DeployAzureVMTemplate(v.VMName, v.VMTemplateId.Value, v.ConnectionId, v.Id, v.SubscriptionId, userName, rg, v.ResourceGroupId ?? 0, _connection.DefaultLocation, true, templates, true)
                : new DeployAzureVMTemplate(v.VMName, v.VMTemplateId.Value, v.ConnectionId, v.Id, v.SubscriptionId, userName, rg, v.ResourceGroupId ?? 0, _connection.DefaultLocation, true, templates);
        }

        protected override BaseOperationTemplate NewDeleteTemplate(IVMConfigData v, string userName, string templatesDir)
        {
            // Unlike deploy, a missing VMTemplateId becomes 0 here.
            return new DeleteAzureVMTemplate(v.VMName, v.VMTemplateId ?? 0, v.ConnectionId, v.Id, v.SubscriptionId, userName,
                GetTenantResourceGroupName(v.SubscriptionId), true, templatesDir);
        }

        /// <summary>The VM of this config as ARM reports it (looked up by name in the tenant's resource group), or null.</summary>
        public override async Task<VMInfoOut> GetVirtualMachineByVmUniqueId(string subscriptionId, string resourceGroup, string userName, int vmConfigId, string vmUniqueId)
        {
            // The config is read in a short-lived repository that is disposed before the ARM call.
            // The lookup is by the config's VMName in the derived tenant group; the resourceGroup
            // and vmUniqueId arguments do not take part.
            IVMConfigData vmConfig;
            using (var vcRepo = VConnectRepoFactory.Create())
                vmConfig = vcRepo.GetVMConfig(subscriptionId, vmConfigId);
            if (vmConfig == null)
                return null;
            return await ArmHelper.GetVirtualMachineInfoOut(GetTenantResourceGroupName(subscriptionId), vmConfig.VMName, subscriptionId);
        }

        public override async Task<VMOperationResultOut> VMPowerOperation(string subscriptionId, string userName, VMOperationInput input)
        {
            IVMConfigData vmConfig;
            using (var vcRepo = VConnectRepoFactory.Create())
                vmConfig = vcRepo.GetVMConfig(subscriptionId, input.VMConfigId);
            // The VM is addressed by its config name in the tenant group. IsSuccess mirrors the
            // HTTP status of the ARM response.
            var response = await ArmHelper.VirtualMachineOp(GetTenantResourceGroupName(subscriptionId), vmConfig.VMName, input.Operation);
            return new VMOperationResultOut
            {
                VMName = vmConfig.VMName,
                Operation = input.Operation,
                IsSuccess = response.Response.IsSuccessStatusCode
            };
        }

        /// <summary>Every VM of the resource group, read through ARM.</summary>
        public Task<List<VMInfoOut>> ListAllVmresulItem(string resourceGroupName, string storageAccountName)
        {
            // Passes null as the first argument to GetVirtualMachines together with the given
            // group.
            return ArmHelper.GetVirtualMachines(null, resourceGroupName);
        }

        /// <summary>The subscription's resource groups, or only the one named.</summary>
        // Creates or updates the resource in the connection's Azure subscription (TenantController.ResourceTemplatesByScope).
        public Task<OperationResultOut> CreateOrUpdateResources(string subscriptionId, SelbeLix.WAP.VConnect.DataContracts.Azure.AzureResourceIn resource)
        {
            return ArmHelper.CreateOrUpdateResources(resource);
        }

        public async Task<List<AzureResourceGroup>> GetResourceGroups(string resourceGroupName = null)
        {
            // A null ARM result flows through Map as an empty list. An empty or null name keeps
            // every group.
            var result = await ArmHelper.GetResourceGroupsTask();
            return Map(result?.ResourceGroups.Where(g => string.IsNullOrEmpty(resourceGroupName) || g.Name == resourceGroupName));
        }

        /// <summary>The resource groups this product created for tenants (tagged with the creating service), or only the one named.</summary>
        public async Task<List<AzureResourceGroup>> GetTenantResourceGroups(string resourceGroupName = null)
        {
            var result = await ArmHelper.GetResourceGroupsTask();
            // A group qualifies only if it has tags and one of them is
            // ArmHelper.RgwapTenantIdTagName. The name filter then applies as in
            // GetResourceGroups.
            return Map(result?.ResourceGroups.Where(g => g.Tags != null && g.Tags.ContainsKey(ArmHelper.RgwapTenantIdTagName)
                && (string.IsNullOrEmpty(resourceGroupName) || g.Name == resourceGroupName)));
        }

        /// <summary>
        /// Copies id, name, location and tags into the contract type. A null sequence gives an
        /// empty list.
        /// </summary>
        private static List<AzureResourceGroup> Map(IEnumerable<Microsoft.Azure.Management.Resources.Models.ResourceGroupExtended> groups)
        {
            return (groups ?? Enumerable.Empty<Microsoft.Azure.Management.Resources.Models.ResourceGroupExtended>())
                .Select(g => new AzureResourceGroup { Id = g.Id, Name = g.Name, Location = g.Location, Tags = g.Tags }).ToList();
        }

        /// <summary>
        /// Deletes the resource group through ARM. On an Azure subscription shared between tenants
        /// only a group this product created for a tenant is deleted.
        /// </summary>
        public async Task<OperationResult> DeleteResourceGroup(string subscriptionId, string resourceGroupName, string userName, bool isExclusiveSubscription)
        {
            // On an exclusive subscription no check is made. On a shared one, the group must be
            // found among the tenant-tagged groups, or an error result is returned without calling
            // ARM.
            if (!isExclusiveSubscription && !(await GetTenantResourceGroups(resourceGroupName)).Any())
                return OperationResult.GetCompletedWithError($"The resource group '{resourceGroupName}' of a shared subscription was not created for a tenant and is not deleted.");
            return ToResult(await ArmHelper.DeleteResourceGroup(resourceGroupName), $"The resource group '{resourceGroupName}' was deleted by {userName}.");
        }

        /// <summary>Deletes one resource of the resource group through ARM, with the same rule for shared subscriptions.</summary>
        public async Task<OperationResult> DeleteResource(string subscriptionId, string resourceGroupName, string resourceName, string resourceType,
            string userName, bool isExclusiveSubscription, string sourceType)
        {
            // Same tenant-tag check as for deleting a group. Only the group is checked, not the
            // resource itself.
            if (!isExclusiveSubscription && !(await GetTenantResourceGroups(resourceGroupName)).Any())
                return OperationResult.GetCompletedWithError($"The resource group '{resourceGroupName}' of a shared subscription was not created for a tenant: its resources are not deleted.");
            return ToResult(await ArmHelper.DeleteResource(resourceGroupName, resourceName, resourceType),
                $"{resourceType} '{resourceName}' was deleted by {userName} ({sourceType}).");
        }

        /// <summary>
        /// Any 2xx status, for example 200, 202 or 204, counts as success with the given message.
        /// Anything else gives an error result naming the status, with the message attached.
        /// </summary>
        private static OperationResult ToResult(Microsoft.Azure.AzureOperationResponse response, string message)
        {
            int status = (int)response.StatusCode;
            return status >= 200 && status < 300 ? OperationResult.GetSuccess(message)
                : OperationResult.GetCompletedWithError($"Azure answered {response.StatusCode}.", message);
        }

        /// <summary>Adds, expands or deletes a data disk of the VM through ARM; answers the disk's name and size.</summary>
        public async Task<VMDiskOperationResult> VMDiskOperation(string subscriptionId, AzureVMDiskOperationInput input, IConnectionData connection, IVMConfigData vmConfig)
        {
            // Works as read-modify-write: the VM model is fetched, its data-disk list is edited in
            // memory, and the whole model is written back with CreateOrUpdateAsync.
            string rg = GetTenantResourceGroupName(subscriptionId);
            using (var client = await ArmHelper.GetComputeManagementClient())
            {
                var vm = await client.VirtualMachines.GetAsync(rg, vmConfig.VMName);
                var disks = vm.StorageProfile.DataDisks;
                var disk = disks.FirstOrDefault(d => d.Name == input.DiskName);
                // The operation name is compared case-insensitively, so "Add" and "ADD" both
                // match. A null operation falls to the error branch.
                string operation = input.DiskOperation?.ToLowerInvariant();
                // A new disk takes LUN 0 on an empty list, otherwise the highest LUN plus one;
                // LUNs 0 and 2 give 3. The name is not checked against existing disks. Expand and
                // delete both require a disk with that name, or the error is thrown before
                // anything is written.
                if (operation == "add")
                    disks.Add(new Microsoft.Azure.Management.Compute.Models.DataDisk { Name = input.DiskName, DiskSizeGB = input.DiskSize, Lun = disks.Count == 0 ? 0 : disks.Max(d => d.Lun) + 1 });
                else if (disk != null && operation == "expand")
                    disk.DiskSizeGB = input.DiskSize;
                else if (disk != null && operation == "delete")
                    disks.Remove(disk);
                else
                    throw new SelbeLixOpError($"Invalid disk operation '{input.DiskOperation}' on disk '{input.DiskName}' of VM '{vmConfig.VMName}'.");
                await client.VirtualMachines.CreateOrUpdateAsync(rg, vmConfig.VMName, vm);
                // Echoes the requested name and size rather than reading them back from Azure.
                return new VMDiskOperationResult { DiskName = input.DiskName, DiskSizeGB = input.DiskSize.ToString() };
            }
        }

        /// <summary>The enabled Azure VM sizes a template can be deployed with.</summary>
        public static List<ComputeInstanceOut> GetAvailableComputeInstanceOuts(IVSphereVMTemplateDefData vmTemplate, IVConnectOpsProviderRepository context)
        {
            // The query is materialized with ToList before ComputeInstanceOut objects are built.
            // Only enabled sizes in AzureComputeInstanceGroup are returned.
            return context.GetComputeInstances(c => c.ComputeInstanceGroup == AzureComputeInstanceGroup && c.IsEnabled)
                .ToList().Select(c => new ComputeInstanceOut(c)).ToList();
        }
    }
}
