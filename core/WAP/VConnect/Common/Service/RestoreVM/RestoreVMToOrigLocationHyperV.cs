/*
 * Restores a Hyper-V VM from a backup restore point to its original place, then brings the stored
 * compute size in line with what the restored VM reports. Restore resolves the script server for
 * the backup connection and the VMM server credentials. It runs an availability check script, then
 * queues the restore script and blocks until it ends. Only after the script succeeds does it open
 * a repository, read the live VM's CPU and memory, and, when they differ from the config, point
 * the config at a matching or newly added compute instance. Each helper opens and disposes its own
 * repository from the factory.
 */
using SelbeLix.WAP.Common;
using SelbeLix.WAP.Common.PowerShell;
using SelbeLix.WAP.Common.PowerShell.PsHost;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.Common.Backups.ScriptCommands;
using SelbeLix.WAP.VConnect.DataContracts.Backups;
using SelbeLix.WAP.VConnect.Api.Backups.ScriptCommands;
using System;
using System.Linq;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.Backups;
using SelbeLix.WAP.VConnect.DataContracts.SystemCenter;
using SelbeLix.WAP.VConnect.DataContracts.Veeam;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.ScriptExtensions.Backups.Results;

namespace SelbeLix.WAP.VConnect.Common.Service.RestoreVM
{
    /// <summary>
    /// Stateless: every value lives in locals of Restore, so one instance can serve several
    /// restores in turn.
    /// </summary>
    public class RestoreVMToOrigLocationHyperV
    {        
        /// <summary>
        /// Throws SelbeLixOpError when validation or the restore script fails, and before that
        /// nothing in the repository is changed.
        /// </summary>
        public void Restore(IVConnectRepositoryFactory repositoryFactory, BackupRestorePointIn restorePointIn, string subscriptionId)
        {
            // The same script server info is passed to both the availability check and the restore
            // script, so both run against the endpoint of the restore point's backup connection.
            var scriptServerInfo = SelbeLix.WAP.VConnect.Api.ServerInfoFactory.GetInstance(repositoryFactory).GetVeeamServerInfo(restorePointIn.BackupConnectionId);

            // Can throw before any script runs, when the subscription's SPF connection has no VMM
            // cloud id.
            var vmmCloudServerInfo = GetServerInfo(repositoryFactory, restorePointIn, subscriptionId);
            // Runs before the restore is queued, so a VM the check reports as unavailable stops
            // the call with nothing started on the backup server.
            ValidateServerContextIfRequired(vmmCloudServerInfo, restorePointIn, scriptServerInfo);
            // The session label uses the current UTC time, so two restores of the same VM get
            // different labels. No host is named: the VM goes back to its original host.
            var restoreVMToOrigLocation = new RestoreVMHyperV(restorePointIn.BackupJobName, restorePointIn.VirtualMachineName, restorePointIn.Id, null, false, null, null, $"VConnect_{DateTime.UtcNow}", false, false, vmmCloudServerInfo.VMMServerName, vmmCloudServerInfo.VMMServerUsername, vmmCloudServerInfo.VMMServerPassword);

            // The generic argument is the plain ScriptResult, because only success, message and
            // exception are read here, not a typed payload.
            var restoreOperation = new ScriptExecutionTask<ScriptResult>(restoreVMToOrigLocation, scriptServerInfo);
            // Blocks the calling thread until the queued script has finished, so everything below
            // sees the final outcome.
            var restoreScriptExecutionTask = restoreOperation.QueueAndWaitForCompletion();
            if (!restoreScriptExecutionTask.IsSuccess)
            {
                var restoreFailMessage = string.Format(Resources.VConnectManager.RestoreVmOperationFailedMessage, restoreScriptExecutionTask.Message);
                // The user message carries only the script's message, while the log message adds
                // the restore point text and the exception for diagnosis.
                var restoreFailLogMessage = string.Format(Resources.ResourceManager.ExceptionDetails, restoreFailMessage, restorePointIn.ToString(), restoreScriptExecutionTask.Exception);
                throw new SelbeLixOpError(restoreFailMessage, restoreFailLogMessage);
            }

            // This repository is opened only after a successful restore, so a failed script leaves
            // config rows untouched.
            using (var vconnectRepository = repositoryFactory.Create())
            {
                //Restore should results in new VM with correct configurations instead of preponed one.
                var restoredVm = vconnectRepository.VMConfigDatas.FirstOrDefault(x => x.SubscriptionId == subscriptionId && x.VMName == restorePointIn.VirtualMachineName);
                // Without a config row there is no stored size to follow the restored VM.
                if (restoredVm == null)
                {
                    return;
                }
                // Finds the SpfVmCloud connection that owns the config row; the provider built
                // next queries the VM through it.
                var connectionData = vconnectRepository.PlatformConnections.FirstOrDefault(x => x.ConnectionId == restoredVm.ConnectionId && x.ConnectionType == (ConnectionTypeEnum.SpfVmCloud));
                
                // Reads the restored VM by name from the cloud and blocks on the task; its
                // ConfigNumCpu and ConfigMemoryMB are compared with the stored instance below.
                var vmInfo = new SpfVmCloud.SpfVmCloudConnectionProvider(connectionData, repositoryFactory, repositoryFactory).GetVirtualMachine(subscriptionId, string.Empty, $"VConnect_{DateTime.UtcNow}", 0, restorePointIn.VirtualMachineName).Result;

                //Get Available ComputeInstance based on CPU and memory, If not exist then Create New Instance.
                if (vmInfo.ConfigNumCpu != restoredVm.ComputeInstance.CPUCores || vmInfo.ConfigMemoryMB != restoredVm.ComputeInstance.MemoryMB)
                {
                    // Looks only inside the group of the current instance. Example: the config
                    // holds 2 cores and 4096 MB, the VM reports 4 and 8192, so a 4/8192 instance
                    // is sought in that group.
                    var computeInstance = vconnectRepository.GetComputeInstance(vmInfo.ConfigNumCpu, vmInfo.ConfigMemoryMB, restoredVm.ComputeInstance.ComputeInstanceGroup);

                    if (computeInstance == null)
                    {
                        // Reached when the group has no instance of that size; a custom instance
                        // with the reported CPU and memory is returned, created if needed.
                        computeInstance = vconnectRepository.AddCustomComputeInstanceIfNotExists(vmInfo.ConfigNumCpu, vmInfo.ConfigMemoryMB);
                    }

                    // The row is fetched again by subscription and id, and only its
                    // ComputeInstanceId changes.
                    var vmConfig = vconnectRepository.GetVMConfig(restoredVm.SubscriptionId, restoredVm.Id);
                    vmConfig.ComputeInstanceId = computeInstance.Id;
                    // The only save in Restore, so when the sizes already match nothing is
                    // written.
                    vconnectRepository.SaveChanges();
                }
            }
        }       

        /// <summary>
        /// Returns the VMM server name and credentials: from the SPF connection when one exists for
        /// the subscription and VM, else from the VMM data kept on the backup connection.
        /// </summary>
        private VMCloudConnectionDetailsIn GetServerInfo(IVConnectRepositoryFactory vConnectRepositoryFactory, BackupRestorePointIn restorePointIn, string subscriptionId)
        {
            var vmmVeeamServerInfo = new VMCloudConnectionDetailsIn();

            using (var vconnectRepository = vConnectRepositoryFactory.Create())
            {
                // Wraps the platform connection stored for the backup connection with type Veeam;
                // its VMCloudServerInfo is read only in the else branch.
                var veeeamDataConnection = new VeeamBackupConnectionIn(vconnectRepository.GetPlatformConnectionData(restorePointIn.BackupConnectionId, ConnectionTypeEnum.Veeam));
                // Looked up by subscription id and VM name; null means the VM has no SPF
                // connection and the backup connection's data is used.
                var spfConnection = RestoreVMHelper.GetSpfConnection(vconnectRepository, subscriptionId, restorePointIn.VirtualMachineName);
                if (spfConnection != null)
                {
                    // An SPF connection without a VMM cloud id is rejected, not left to fall back
                    // to the backup connection.
                    if (string.IsNullOrWhiteSpace(spfConnection.VmmCloudId))
                    {
                        throw new SelbeLixOpError(String.Format(Resources.VConnectManager.VmmCloudNotFound));
                    }

                    vmmVeeamServerInfo = new VMCloudConnectionDetailsIn()
                    {
                        VMMServerName = spfConnection.VmmStampName,
                        VMMServerUsername = spfConnection.VmmStampUserName,
                        VMMServerPassword = spfConnection.VmmStampPassword
                    };
                }
                else
                {
                    // Fallback path: the credentials come from the VMM details stored on the
                    // backup connection.
                    vmmVeeamServerInfo = new VMCloudConnectionDetailsIn()
                    {
                        VMMServerName = veeeamDataConnection.VMCloudServerInfo.VMMServerName,
                        VMMServerUsername = veeeamDataConnection.VMCloudServerInfo.VMMServerUsername,
                        VMMServerPassword = veeeamDataConnection.VMCloudServerInfo.VMMServerPassword
                    };
                }
            }
            
            return vmmVeeamServerInfo;
        }
         

        /// <summary>
        /// Throws in two separate cases: when the check script fails, with its message, and when it
        /// succeeds but reports the VM as not available.
        /// </summary>
        private void ValidateServerContextIfRequired(VMCloudConnectionDetailsIn vmHyperVDetails, BackupRestorePointIn restorePointIn, ScriptServerInfo scriptServerInfo)
        {
            var validateVmAvailability = new ScriptExecutionTask<ValidateHyperV_VMAvailabilityResult>(
                new ValidateHyperV_VMAvailability(restorePointIn, vmHyperVDetails.VMMServerName, vmHyperVDetails.VMMServerUsername, vmHyperVDetails.VMMServerPassword), scriptServerInfo);
            var vmAvailabilityResult = validateVmAvailability.QueueAndWaitForCompletion();
            if (!vmAvailabilityResult.IsSuccess)
            {
                throw new SelbeLixOpError(String.Format(Resources.VConnectManager.ValidateVMAvailabilityFailedMessage, vmAvailabilityResult.Message));
            }
            // The typed result is read only after IsSuccess is true, since it carries the
            // availability flag.
            var availabilityStatus = validateVmAvailability.GetResult(vmAvailabilityResult);
            if (!availabilityStatus.Details.IsVMAvailable)
            {
                throw new SelbeLixOpError(Resources.VConnectManager.VmNotAvailableMessage);
            }
        }
    }
}
