/*
 * Imports the virtual machines of an ARM resource group into the VConnect repository as VM config
 * records, skipping names already registered. It matches each new VM's size to an enabled compute
 * instance in the "AzureDefault" group and adds the record with quota usage. It tags the record
 * with the resource group and location, then saves. It then re-reads the record by id, marks it
 * Created and Succeeded, and saves again. It returns a CSV of "name[id]" entries and a progress
 * message.
 */
namespace SelbeLix.WAP.VConnect.Platforms.Azure.Operations
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using ApiClient.DataContracts.VM;

    using SelbeLix.WAP.Common.VConnect;

    using DataContracts;

    using SelbeLix.Operations.Common;

    using Public.Contracts;
    using Public.Contracts.Provider;

    public class SyncResourceGroupVmToVConnectOp : GeneralArmTemplateDeploymentOp
    {
        public override string OpDescription { get { return "SyncResourceGroupVmToVConnectOp"; } }

        public long TenantResourceGroupId { get; set; }

        public string Location { get; set; }

        /// <summary>
        /// Location resolution follows the same fallback order as the resource group creation
        /// operation: the set value, then "DefaultLocation", then the connection default.
        /// </summary>
        public SyncResourceGroupVmToVConnectOp(IVConnectOpsProviderRepositoryFactory repository, JsonParameters inputParameters)
            : base(repository, inputParameters)
        {
            if (string.IsNullOrEmpty(Location)
                && inputParameters.ContainsKey("DefaultLocation"))
            {
                Location = inputParameters["DefaultLocation"];
            }

            if (string.IsNullOrEmpty(Location))
            {
                Location = Connection.DefaultLocation;
            }
        }

        public override OperationResult Execute()
        {
            using (var vConnectRepository = RepositoryFactory.Create())
            {
                // Adding VMs and compute instance lookups need IVConnectRepository. If the cast
                // fails, the operation stops before ARM is called.
                var platformRepository = vConnectRepository as IVConnectRepository;
                if (platformRepository == null)
                {
                    return OperationResult.GetCompletedWithError(
                       "Required IVConnectRepository context is not available for the operation to execute.");
                }

                var listOfSyncdVms = new List<string>();
                var outputMessage = "Synching..";
                // Blocks on the async ARM call that lists the VMs in the resource group.
                var vmInfos = Arm.GetVirtualMachines(SubscriptionId, ResourceGroupName).Result;
                foreach (var vmInfo in vmInfos)
                {
                    // A VM counts as existing by subscription, TenantResourceGroupId, connection
                    // id and VM name. Existing VMs are left untouched.
                    var isAlreadyExists = vConnectRepository.GetVMConfig(
                        SubscriptionId,
                        TenantResourceGroupId,
                        PlatformConnectionId,
                        vmInfo.VMName) != null;
                    if (isAlreadyExists)
                    {
                        continue;
                    }

                    // Reads the ARM size from custom properties. The indexer assumes the
                    // "ComputeInstanceName" key is present.
                    var vmSize = vmInfo.CustomProperties["ComputeInstanceName"];
                    var ci = platformRepository.GetComputeInstances(
                            ci1 => ci1.ComputeInstanceGroup == "AzureDefault"
                            && ci1.IsEnabled && ci1.Name == vmSize).FirstOrDefault();
                    // Quota usage is fetched again for each VM and passed to AddVMConfig.
                    var subscriptionQuotaUsage = platformRepository.GetSubscriptionQuotaUsage(SubscriptionId);
                    outputMessage += Environment.NewLine + $" Adding New found VM: '{vmInfo.VMName}'...";
                    var vm = platformRepository.AddVMConfig(
                        SubscriptionId,
                        new CreateVMConfigInput
                        {
                            ComputeInstanceId = ci?.Id ?? 0,
                            ConnectionId = PlatformConnectionId,
                            ConnectionType = ConnectionTypeEnum.Azure,
                            VMName = vmInfo.VMName
                        },
                        subscriptionQuotaUsage,
                        UserEmailId);

                    // The properties and ResourceGroupId are set on the added record, then
                    // persisted by this SaveChanges.
                    vm.SetCustomProperty("ResourceGroupName", ResourceGroupName, false);
                    vm.SetCustomProperty("Location", Location, false);
                    vm.ResourceGroupId = TenantResourceGroupId;
                    platformRepository.SaveChanges();

                    // Entries look like "vm1[42]", with the id taken after the save.
                    listOfSyncdVms.Add($"{vmInfo.VMName}[{vm.Id}]");

                    // The status update goes through the outer repository by id and is followed by
                    // a second SaveChanges.
                    var singleOrDefault = vConnectRepository.GetVMConfig(SubscriptionId, vm.Id);
                    singleOrDefault.CurrentState = ResourceConfigState.Created;
                    singleOrDefault.LastOperationMessage = "Successfully Syncd.";
                    singleOrDefault.OperationStatus = ResourceConfigOperationStatus.Succeeded;
                    singleOrDefault.LastConfigUpdatedTime = DateTime.UtcNow;
                    singleOrDefault.LastOperationTime = DateTime.UtcNow;
                    vConnectRepository.SaveChanges();
                }

                // With no new VMs, "SyncdVmsCsv" is empty and the message stays "Synching..", yet
                // the result is still a success.
                var outputParameters = new JsonParameters
                {
                    { "SyncdVmsCsv", string.Join(",", listOfSyncdVms) },
                    { "OutputMessage", outputMessage }
                };
                return OperationResult.GetSuccessWithResult("Successfully Sync'd ResourceGroup Virtual Machines. " + outputMessage, outputParameters);
            }
        }
    }
}
