/*
 * Restores a VMware VM from a backup restore point to its original vSphere location and makes its
 * config row active again. Restore finds the VM's non-active config row and derives host,
 * datacenter, resource pool, folders, datastore and network folder from it and its runtime data.
 * It runs the restore script on the backup server and waits for it. On success it reads the
 * restored VM from vSphere, marks the config Active, and passes both to
 * RestoreVMHelper.SyncRestoredNewVm with the target properties as JSON. One repository spans the
 * whole call and is saved once at the end, so a failed script leaves nothing saved.
 */
using System;
using System.Linq;
using System.Linq.Dynamic.Core;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.Common.PowerShell;
using SelbeLix.WAP.VConnect.Api;
using SelbeLix.WAP.VConnect.Api.Backups.ScriptCommands;
using SelbeLix.WAP.VConnect.DataContracts.VM;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.Backups;
using SelbeLix.WAP.Common.PowerShell.PsHost;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.ScriptExtensions.Backups.Results;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.Persistence.Sql;
using System.Data.Entity;
using Newtonsoft.Json;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;

namespace SelbeLix.WAP.VConnect.Common.Service.RestoreVM
{
    /// <summary>
    /// Stateless: Restore takes all inputs as arguments and keeps everything in one repository
    /// scope.
    /// </summary>
    public class RestoreVMToOrigLocationVMware
    {       
        public void Restore(IVConnectRepositoryFactory repositoryFactory, BackupRestorePointIn restorePointIn, string subscriptionId)
        {
            using (var vconnectRepository = repositoryFactory.Create())
            {
                // Only rows not in the Active state match, so a VM whose config is still active
                // cannot be restored through this path.
                var vmConfigData = vconnectRepository.VMConfigDatas.FirstOrDefault(x => x.SubscriptionId == subscriptionId && x.VMName == restorePointIn.VirtualMachineName &&  x.CurrentState != ResourceConfigState.Active);

                if(vmConfigData == null)
                {
                    throw new SelbeLixOpError(Resources.VConnectManager.RestoreNoSuch);
                }

                // Runtime data may be missing; the null-conditional call then gives a null network
                // folder to the restore command.
                var vmwareVMRuntimeData = vconnectRepository.VMRuntimeDatas.FirstOrDefault(x => x.VMConfigDataId == vmConfigData.Id);
                var custPropTargetNetworkFolder = vmwareVMRuntimeData?.GetCustomProperty(VMCustomPropertyKey.TargetNetworkFolder.ToString());
                var targetDataStoreName = vmConfigData.GetVMPathDataStoreName();
                VirtualMachineDetailsHelper virtualMachineDetails = VirtualMachineDetailsHelper.GetVMDetails(vmConfigData);

                var vsphereConnectionData = vconnectRepository.GetVSphereConnection(virtualMachineDetails.ConnectionId);

                // Only the host part of the vSphere server URL is passed, without scheme, port or
                // path; the placement fields come from the helper built from the config's custom
                // properties.
                var restoreVMLocationCommand = new RestoreVMVMware(restorePointIn.BackupJobName, restorePointIn.VirtualMachineName, restorePointIn.Id, new System.Uri(vsphereConnectionData.HostServerUrl).Host, custPropTargetNetworkFolder, vsphereConnectionData.Datacenter, false,
                    null, virtualMachineDetails.ResourcePoolName, virtualMachineDetails.FolderName, virtualMachineDetails.RootFolderPath, targetDataStoreName, $"VConnect_{DateTime.UtcNow}", false, false);

                var jobEndpointServerInfo = ServerInfoFactory.GetInstance(repositoryFactory).GetVeeamServerInfo(restorePointIn.BackupConnectionId);

                var restoreOperation = new ScriptExecutionTask<ScriptResult>(restoreVMLocationCommand, jobEndpointServerInfo);
                var restoreOperationResult = restoreOperation.QueueAndWaitForCompletion();

                // The throw happens before any change to vmConfigData, so the repository holds no
                // edits when it is disposed.
                if (!restoreOperationResult.IsSuccess)
                {
                    var failMessage = string.Format(Resources.VConnectManager.RestoreVmOperationFailedMessage, restoreOperationResult.Message);
                    var logMessage = string.Format(Resources.ResourceManager.ExceptionDetails,
                                                    failMessage,
                                                   restorePointIn.ToString(),
                                                   restoreOperationResult.Exception);

                    throw new SelbeLixOpError(failMessage, logMessage);
                }

                var subscriptionData = vconnectRepository.GetSubscriptionData(vmConfigData.SubscriptionId);
               
                var vMwareVMLocation = new VMwareVMLocation(vmConfigData, subscriptionData);

                var vsphereClient = new SimpleClient.VSphereClient(vsphereConnectionData, vMwareVMLocation, null);

                // Blocks until vSphere returns the restored VM's info, which SyncRestoredNewVm
                // uses to refresh the stored data.
                var vmInfoTask = vsphereClient.GetVMInfo(vmConfigData.VMName).GetResult<SimpleClient.VMInfo>();
                var vmwarePlatformConnectionData = new PlatformConnectionData(vsphereConnectionData);
                // Four target keys are written; three are copied from the config's custom
                // properties, but the root folder comes from VMwareVMLocation.
                string tempCustomPropertyStr = JsonConvert.SerializeObject(
                    new System.Collections.Generic.Dictionary<string, string>
                    {
                        {VMCustomPropertyKey.TargetFolder.ToString(),vmConfigData.GetCustomProperty(VMCustomPropertyKey.TargetFolder.ToString()) },
                        {VMCustomPropertyKey.TargetResourcePool.ToString(),vmConfigData.GetCustomProperty(VMCustomPropertyKey.TargetResourcePool.ToString())  },
                        { VMCustomPropertyKey.TargetNetworkFolder.ToString(),vmConfigData.GetCustomProperty(VMCustomPropertyKey.TargetNetworkFolder.ToString())  },
                        { VMCustomPropertyKey.TargetRootFolder.ToString(),vMwareVMLocation.RootFolderPath  } 
                    },
                    Newtonsoft.Json.Formatting.Indented);

                vmConfigData.LastOperationMessage = Resources.RestoreOperationMessages.RestoreTargetToBeDestroyed; // VM restore to orig. 
                // Set before the sync call, so the helper sees the row already marked Active.
                vmConfigData.CurrentState = ResourceConfigState.Active;

                RestoreVMHelper.SyncRestoredNewVm(vconnectRepository, vmInfoTask, subscriptionData.SubscriptionId, restorePointIn, 
                    vmwarePlatformConnectionData, vmConfigData, tempCustomPropertyStr, null);

                // Single commit for the state change and whatever SyncRestoredNewVm added to the
                // repository.
                vconnectRepository.SaveChanges();
            }
        }
         
    }
}
