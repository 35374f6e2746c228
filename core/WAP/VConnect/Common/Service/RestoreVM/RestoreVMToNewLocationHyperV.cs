/*
 * Restores a backed-up Hyper-V virtual machine under a new name by running three scripts in
 * sequence on the Veeam server of the backup connection. The first script reads the restore point.
 * The VMM credentials come from an SPF cloud connection found for the subscription and the
 * original VM, or, failing that, from the Veeam connection's VM cloud settings. A before-restore
 * script then uses those credentials and returns the repository path to restore into. The restore
 * script writes the VM under that path, and RestoreVMHelper.HyperVPostRestorationTasks finishes
 * the work. Each step reads the result of the step before it, so any failed script goes to
 * RestoreVMHelper.ThrowError before the next step starts.
 */
using System;
using System.Data.Entity;
using System.Linq;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api;
using SelbeLix.WAP.VConnect.Api.Backups.ScriptCommands;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.Api.Backups.Results;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.Backups;
using SelbeLix.WAP.VConnect.Common.Backups.ScriptCommands;
using SelbeLix.WAP.VConnect.DataContracts.Backups;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.DataContracts.SystemCenter;
using SelbeLix.WAP.VConnect.DataContracts.Veeam;
using SelbeLix.WAP.VConnect.Persistence.Sql;
using SelbeLix.WAP.VConnect.Public.Contracts;

namespace SelbeLix.WAP.VConnect.Common.Service.RestoreVM
{
    public class RestoreVMToNewLocationHyperV
    {
        public void Restore(IVConnectRepositoryFactory repositoryFactory,
            BackupRestorePointIn restorePointIn, string subscriptionId, string ownerUserId)
        {
            string vmName = restorePointIn.NewVirtualMachineName;

            var command = new GetBackupRestorePoint(restorePointIn.Id);

            // This Veeam server info is reused for all three script tasks below, so every step
            // runs against the backup connection's server.
            var serverInfo = ServerInfoFactory
                .GetInstance(repositoryFactory).GetVeeamServerInfo(restorePointIn.BackupConnectionId);
            var getBackup = new ScriptExecutionTask<BackupJobRestorePointsResult>(command, serverInfo);
            // This blocks until the script completes. Only IsSuccess and Message are checked
            // before the typed result is read.
            var backupResult = getBackup.QueueAndWaitForCompletion();

            //Getting backup restore point details
            if (!backupResult.IsSuccess)
            {
                var error = $"Restore Virtual Machine failed due to {backupResult.Message}";
                // The code after this block reads the script's typed result, so the failure path
                // hands the caller's input, the script result and the message to
                // RestoreVMHelper.ThrowError.
                RestoreVMHelper.ThrowError(restorePointIn, backupResult, error);
            }

            // Only the first detail entry is used. Its Hyper-V host name, VM name, VM id and
            // storage path describe the original VM to both later scripts.
            var backupJobRestorePoint = getBackup.GetResult(backupResult).Details[0];

            // The repository is used here only for lookups. The post-restoration tasks receive the
            // factory instead.
            using (var repository = repositoryFactory.Create())
            {
                //Get the connection details
                var veeamConConfig = new VeeamBackupConnectionIn(
                    repository.GetPlatformConnectionData(restorePointIn.BackupConnectionId,
                        ConnectionTypeEnum.Veeam));

                //Checking the subscription(at vconnect level) already existing to restore CloudVm
                var existingVm = repository.VMConfigDatas.FirstOrDefault(e =>
                    e.SubscriptionId == subscriptionId &&
                    e.VMName == restorePointIn.VirtualMachineName &&
                    e.ConnectionType == ConnectionTypeEnum.SpfVmCloud);

                // These two values record which credential source was chosen. Both are passed on
                // to the post-restoration tasks.
                VMCloudConnectionDetailsIn vmCloudConnectionDetailsIn = null;
                var isSpfConnection = false;
                // if the restore onprem namespace exists in vconnect database as on spf, fetch the VMMinformation from spf.
                // this is only done when backup was taken from onprem for a spf namespace

                var spfVmCloudConnection = RestoreVMHelper.GetSpfConnection(
                    vConnectRepo: repository,
                    vConnectSubscriptionId: subscriptionId,
                    vMName: restorePointIn.VirtualMachineName);

                // An SPF connection found for the subscription and original VM name selects the
                // SPF path. Only that path runs the quota check against SpfVmCloud.
                if (spfVmCloudConnection != null)
                {
                    //Checking for quota
                    RestoreVMHelper.CheckQuota(repository, existingVm, subscriptionId,
                        ConnectionTypeEnum.SpfVmCloud, "Restore Virtual Machine");

                    // This overwrites the caller's HyperVCloudId with the VMM cloud id. The new
                    // value reaches the before-restore script as its cloud and later travels into
                    // the post-restoration tasks inside restorePointIn.
                    restorePointIn.HyperVCloudId = spfVmCloudConnection.VmmCloudId;
                    if (string.IsNullOrWhiteSpace(restorePointIn.HyperVCloudId))
                    {
                        // An empty or whitespace cloud id stops the restore before any VM-changing
                        // script has been queued.
                        throw new SelbeLixOpError($"Restore failed. Target Cloud Id is mandatory for On-Premise restore");
                    }
                    //Get the spf connection details to make the BeforeRestore script run.
                    vmCloudConnectionDetailsIn = new VMCloudConnectionDetailsIn()
                    {
                        VMMServerName = spfVmCloudConnection.VmmStampName,
                        VMMServerUsername = spfVmCloudConnection.VmmStampUserName,
                        VMMServerPassword = spfVmCloudConnection.VmmStampPassword
                    };

                    isSpfConnection = true;
                }
                else
                {
                    //Get the VMM connection details from the veeam config
                    vmCloudConnectionDetailsIn = new VMCloudConnectionDetailsIn()
                    {
                        VMMServerName = veeamConConfig.VMCloudServerInfo.VMMServerName,
                        VMMServerUsername = veeamConConfig.VMCloudServerInfo.VMMServerUsername,
                        VMMServerPassword = veeamConConfig.VMCloudServerInfo.VMMServerPassword
                    };
                }

                var beforeRestoreTask = new ScriptExecutionTask<SCVMMBeforeVMRestoreDetailsResult>(
                    operationCommand: new SCVMM_BeforeVMRestoredHyperV(
                        newVMName: vmName,
                        subscriptionId: subscriptionId,
                        ownerUserId: ownerUserId,
                        cloud: restorePointIn.HyperVCloudId,
                        origHostName: backupJobRestorePoint.HyperVHostName,
                        origVMName: backupJobRestorePoint.HyperVVMName,
                        origVMId: backupJobRestorePoint.HyperVVMId,
                        origVMLocation: backupJobRestorePoint.HyperVVMStoragePathOnHost,
                        vmmServerName: vmCloudConnectionDetailsIn.VMMServerName,
                        vmmUserName: vmCloudConnectionDetailsIn.VMMServerUsername,
                        vmmPassword: vmCloudConnectionDetailsIn.VMMServerPassword),
                    scriptServerInfo: serverInfo);

                // The before-restore script gets both the original VM's identity and the new name,
                // and its details supply RestoreToPath.
                var beforeRestoreVmResult = beforeRestoreTask.QueueAndWaitForCompletion();

                if (!beforeRestoreVmResult.IsSuccess)
                {
                    var error = $"Restore Virtual Machine failed.{beforeRestoreVmResult.Message}";
                    RestoreVMHelper.ThrowError(restorePointIn, beforeRestoreVmResult, error);
                }

                var restorationRepoPath = beforeRestoreTask.GetResult(beforeRestoreVmResult).Details.RestoreToPath;
                // For example, RestoreToPath "D:\Repo" and vmName "web01" give "D:\Repo\Virtual
                // Machines\web01".
                var restoreToPath = $@"{restorationRepoPath}\Virtual Machines\{vmName}";

                // The arguments are positional: job name, original VM name, restore point id,
                // original host, new name, target path, and a reason string built from the owner
                // id and the current UTC time in the current culture's format.
                var restoreCommand = new RestoreVMHyperV(
                        restorePointIn.BackupJobName,
                        restorePointIn.VirtualMachineName,
                        restorePointIn.Id,
                        backupJobRestorePoint.HyperVHostName,
                        true,
                        vmName,
                        restoreToPath,
                        $"{ownerUserId}_{DateTime.UtcNow}",
                        false, //vconnect should control all the auto start/ on new resource settings from restoreoptions
                        true,
                        string.Empty,
                        string.Empty,
                        string.Empty);

                var restoreTask = new ScriptExecutionTask<ScriptResult>(
                    restoreCommand, serverInfo);
                // Only success is checked here; the restore script's output is not read further.
                var result = restoreTask.QueueAndWaitForCompletion();
                if (!result.IsSuccess)
                {
                    var error = $"Restore Virtual Machine failed.{result.Message}";
                    RestoreVMHelper.ThrowError(restorePointIn, result, error);
                }

                // existingVm is null when no SpfVmCloud record matched the original VM name in
                // this subscription. ConnectionTypeEnum.Veeam is passed whichever credential
                // source was used.
                RestoreVMHelper.HyperVPostRestorationTasks(
                    repositoryFactory,
                    existingVm,
                    restorePointIn,
                    subscriptionId,
                    ownerUserId,
                    ConnectionTypeEnum.Veeam,
                    vmCloudConnectionDetailsIn,
                    isSpfConnection);
            }
        }
    }
}
