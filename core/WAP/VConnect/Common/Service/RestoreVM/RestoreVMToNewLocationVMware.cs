/*
 * Restores a backed-up VMware virtual machine under a new name, placing it next to the original on
 * the same vSphere connection, resource pool, folder and datastore. The new name must not be taken
 * by any VM record that is not marked deleted. The original VM must be recorded for the
 * subscription, and the quota is checked before anything else happens. The Veeam restore script
 * then runs on the backup connection's server with power-on turned off. After it succeeds, vSphere
 * is queried for the new VM, and RestoreVMHelper.SyncRestoredNewVm records it with a JSON
 * description of its location. If that query fails, an error is raised even though the restore
 * script itself succeeded.
 */
using System.Data.Entity;
using System.Linq;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.Backups.ScriptCommands;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.Backups;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.DataContracts.VM;
using SelbeLix.WAP.VConnect.Persistence.Sql;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.VSphere;
using Newtonsoft.Json;
using SimpleClient;
using SimpleClient.Providers;
using System;
using System.Collections.Generic;

namespace SelbeLix.WAP.VConnect.Common.Service.RestoreVM
{
    public class RestoreVMToNewLocationVMware
    {
        public void Restore(IVConnectRepositoryFactory repositoryFactory,
            BackupRestorePointIn restorePointIn, string subscriptionId, string ownerUserId)
        {
            //validate target VM name
            if (string.IsNullOrWhiteSpace(restorePointIn.NewVirtualMachineName))
            {
                // Null, empty or whitespace names are rejected before a repository is opened.
                throw new SelbeLixOpError($"Please provide a valid target virtual machine name");
            }

            using (var repository = repositoryFactory.Create())
            {
                //Check vm with given name already present?
                var newVmName = restorePointIn.NewVirtualMachineName.ToLower();
                // The name check ignores case and skips records whose CurrentState is Deleted, so
                // those names may be reused.
                var vmExists = repository.VMConfigDatas.FirstOrDefault(e => e.VMName.ToLower() == newVmName && (int)e.CurrentState != (int)SelbeLix.WAP.VConnect.Public.Contracts.Provider.ResourceConfigState.Deleted);
                // The lookup is not filtered by subscription, so a name used in any subscription
                // blocks the restore.
                if (vmExists != null)
                {
                    throw new SelbeLixOpError($"Restore Virtual Machine failed due to {restorePointIn.NewVirtualMachineName} already exists");
                }

                // The backed-up VM must be recorded for this subscription; the datastore lookup
                // just below dereferences it.
                var existingVm = repository.VMConfigDatas.FirstOrDefault(e =>
                    e.SubscriptionId == subscriptionId &&
                    e.VMName == restorePointIn.VirtualMachineName);
                if (existingVm == null)
                {
                    throw new SelbeLixOpError($"Restore Virtual Machine failed because {restorePointIn.VirtualMachineName} was not found");
                }

                // The datastore comes from the "vm.datastore" custom property of the original VM's
                // runtime record. It is passed to the script as dataStoreName, so the copy lands
                // on the same datastore.
                var datastoreName = repository.VMRuntimeDatas
                    .FirstOrDefault(e => e.VMConfigDataId == existingVm.Id)
                    .GetCustomProperty("vm.datastore");

                //Get the subscription under which the backup has been taken
                var subscription = repository.Subscriptions
                        .First(e => e.SubscriptionId == subscriptionId);

                //Checking for quota
                RestoreVMHelper.CheckQuota(repository, existingVm, subscriptionId,
                    ConnectionTypeEnum.VCenter, "Restore Virtual Machine");

                string dataStore = null;
                if (existingVm != null)
                {
                    //Not a promote operation , restoring to new location
                    dataStore = existingVm.GetVMPathDataStoreName();

                }

                // The original VM's record supplies the connection id, resource pool, folder and
                // root folder path. These place the copy beside the original and also feed the
                // JSON stored after the sync.
                var vmDetailsHelper = VirtualMachineDetailsHelper.GetVMDetails(existingVm);

                //Get vcd/vcenter details
                var vSphereConnection = repository.GetVSphereConnection(vmDetailsHelper.ConnectionId);

                // hostServerName keeps only the host part of the vSphere URL, without scheme, port
                // or path. isPowerUp false leaves the restored VM powered off.
                var command = new RestoreVMVMware(
                    jobName: restorePointIn.BackupJobName,
                    vmName: restorePointIn.VirtualMachineName,
                    restorePointId: restorePointIn.Id,
                    hostServerName: new Uri(vSphereConnection.HostServerUrl).Host,
                    vmRuntimeHostName: null,
                    datacenter: vSphereConnection.Datacenter,
                    isRestoreToNewLocation: true,
                    newVMName: restorePointIn.NewVirtualMachineName,
                    resourcePoolName: vmDetailsHelper.ResourcePoolName,
                    folderName: vmDetailsHelper.FolderName,
                    rootFolderPath: vmDetailsHelper.RootFolderPath,
                    dataStoreName: datastoreName,
                    reason: "Restore_" + DateTime.UtcNow,
                    isPowerUp: false);

                // The script runs on the Veeam server tied to the backup connection, not on the
                // vSphere host.
                var serverInfo = SelbeLix.WAP.VConnect.Api.
                    ServerInfoFactory.GetInstance(repositoryFactory)
                    .GetVeeamServerInfo(restorePointIn.BackupConnectionId);

                var restoreTask = new ScriptExecutionTask<ScriptResult>(
                    operationCommand: command,
                    scriptServerInfo: serverInfo);
                var rs = restoreTask.QueueAndWaitForCompletion();
                // On failure the user-facing text carries only the script message. The additional
                // text adds the input object and the script exception.
                if (!rs.IsSuccess)
                {
                    var error = $"Failed to restore virtual machine due to {rs.Message}";
                    var additional = $"{error}, parameters: {restorePointIn}, exception: {rs.Exception}";
                    throw new SelbeLixOpError(error, additional);
                }

                //Adding resource pool data
                var vmResourcePoolData = new VMwareVMLocation(
                               resourcePoolName: vmDetailsHelper.ResourcePoolName,
                               folderName: vmDetailsHelper.FolderName,
                               folderRootPath: vmDetailsHelper.RootFolderPath);

                // The client is built with the same location the restore targeted.
                var client = new VSphereClient(
                    connection: vSphereConnection,
                   vmLocation: vmResourcePoolData);

                var platformConnectionData = new PlatformConnectionData(vSphereConnection);

                // The restored VM is looked up by its new name, and the outcome of this lookup
                // decides between syncing and throwing.
                var vm = client.GetVMInfo(restorePointIn.NewVirtualMachineName);

                if (vm.IsSuccess)
                {
                    var vmInfo = vm.GetResult<VMInfo>();

                    // Only vm.folderPath comes from the restored VM as vSphere reports it. The
                    // other three values repeat the original VM's placement.
                    var additionalInfo = new Dictionary<string, string>()
                    {
                        { "vm.resourcePool", vmDetailsHelper.ResourcePoolName},
                        { "vm.folder", vmDetailsHelper.FolderName},
                        { "vm.folderPath", vmInfo.VMPathName},
                        { "vm.rootFolderPath", vmResourcePoolData.RootFolderPath}
                    };

                    // The indented JSON is stored as the dataplane state of the synced record.
                    var authInfo = JsonConvert.SerializeObject(additionalInfo, Formatting.Indented);

                    //Sync the restored vm
                    RestoreVMHelper.SyncRestoredNewVm(
                        vConnectRepo: repository,
                        vmInfo: vmInfo,
                        vConnectSubscriptionId: subscription.SubscriptionId,
                        backupRestorePoint: restorePointIn,
                        connection: platformConnectionData,
                        vmConfigData: existingVm,
                        dataplaneState: authInfo,
                        VMSID: ownerUserId);

                    return;
                }

                // This is reached only when the vSphere lookup fails after the restore script has
                // succeeded. The same text is used as both the message and the additional detail.
                var res = $"Failed to restore virtual machine due to {vm.Message}";
                throw new SelbeLixOpError(res, res);
            }
        }
    }
}
