/*
 * Static helpers for restoring a virtual machine from a backup: checking licence and subscription
 * quotas, running the post-restore script and recording the restored machine in the repository.
 * HyperVPostRestorationTasks is the main path. It runs the script and throws through ThrowError on
 * failure. Only for CSV2 sync with a resolvable platform connection does it then fetch the new
 * machine from the SPF VM cloud provider and hand it to SyncRestoredNewVm. SyncRestoredNewVm adds
 * a config record and raw usage unless a same-named machine already exists.
 */
using SelbeLix.Operations.Common;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.Common.PowerShell;
using SelbeLix.WAP.Common.PowerShell.PsHost;
using SelbeLix.WAP.VConnect.Api;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.Api.License;
using SelbeLix.WAP.VConnect.Api.Service;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.Backups;
using SelbeLix.WAP.VConnect.Common.Backups.ScriptCommands;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.Backups;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM;
using SelbeLix.WAP.VConnect.DataContracts.SystemCenter;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using SelbeLix.WAP.VConnect.Common.Service.SpfVmCloud;
using SimpleClient;
using SimpleClient.CommVaultData;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;

namespace SelbeLix.WAP.VConnect.Common.Service.RestoreVM
{
    class RestoreVMHelper
    {
        /// <summary>
        /// Throws SelbeLixOpError when the restore would exceed limits. The licence count covers
        /// records of the given connection type whose state is not 200, plus one for the incoming
        /// machine, so 4 matching records are checked as 5. Resource limits are checked only when
        /// newVM is supplied.
        /// </summary>
        public static void CheckQuota(IVConnectRepository vConnectRepo, IVMConfigData newVM, string vConnectSubscriptionId, ConnectionTypeEnum ConnectionType,string source)
        {
            VConnectLicenseManager.CheckVMCountQuota(vConnectRepo.VMConfigDatas.Count(v => (int)v.CurrentState != 200 && v.ConnectionType != null && v.ConnectionType == ConnectionType) + 1, source);
            if (newVM == null)
                return;

            VMConfigData newVMConfigData = newVM as VMConfigData;

            // Cores and memory come from the compute instance referenced by the new machine's
            // config, not from the machine itself.
            ComputeInstanceData repoInstanceType = vConnectRepo.ComputeInstances.Find(newVMConfigData.ComputeInstanceId);
            Int32 coresRequired = repoInstanceType.CPUCores;
            Int64 memoryRequired = repoInstanceType.MemoryMB;

            // Backup storage already used by this machine counts toward the subscription storage
            // limit.
            long backupStorageRequired = vConnectRepo.GetStorageUsedForVM(newVM.Id);


            string message;

            // On failure, IsWithinLimits fills message with the exceeded limit, which is embedded
            // in the thrown error text.
            if (!vConnectRepo.GetSubscriptionQuotaUsage(vConnectSubscriptionId).IsWithinLimits(coresRequired, (long)memoryRequired, 0, backupStorageRequired, out message))
            {
                throw new SelbeLixOpError(string.Format(Resource.CommonString.VMQuotaExceeded, message));
            }



        }

        public static void SyncRestoredNewVm(IVConnectRepository vConnectRepo, VMInfo vmInfo, string vConnectSubscriptionId, BackupRestorePointIn backupRestorePoint, PlatformConnectionData connection, VMConfigData vmConfigData, string dataplaneState = null,string VMSID=null)
        {
            // Matching is case-insensitive on the new machine name within the subscription,
            // ignoring Deleted records, so a repeated sync for the same name adds nothing.
            var vmCount = vConnectRepo.VMConfigDatas.Where(v => (int)v.CurrentState != (int)ResourceConfigState.Deleted && v.SubscriptionId == vConnectSubscriptionId && v.VMName.Equals(backupRestorePoint.NewVirtualMachineName, StringComparison.OrdinalIgnoreCase)).ToList().Count;
            // Stays null for connection types other than Azure and SpfVmCloud, and is passed on as
            // null.
            IEnumerable<IComputeInstanceData> siList = null;

            if (vmCount != 0)
                return;

            // The connection's numeric type picks which compute instance list the new record can
            // be matched against.
            ConnectionTypeEnum contype = (ConnectionTypeEnum)connection.ConnectionType;

            switch (contype)
            {
                case Public.Contracts.ConnectionTypeEnum.Azure:
                    {
                        siList = vConnectRepo.GetComputeInstances();
                        break;
                    }
                case Public.Contracts.ConnectionTypeEnum.SpfVmCloud:
                    {
                        siList = vConnectRepo.GetComputeInstances(SelbeLix.WAP.VConnect.Resource.CommonString.RedHatPlatform);
                        break;
                    }
            }

            string profile = SelbeLix.WAP.VConnect.Resource.CommonString.ManagedDataProfile;
            IVMConfigData newVMConfigData = VirtualMachinesService.CreateNewVMConfigData(connection, siList, vConnectSubscriptionId, vmInfo, dataplaneState, SelbeLix.WAP.VConnect.Resource.CommonString.DataPlaneCreationSource, vConnectRepo, vmConfigData, VMSID);
            // The last operation and the managed data profile are set on the unsaved config before
            // it is copied into a persisted entity.
            vConnectRepo.UpdateVMConfigLastOperation(newVMConfigData, dataplaneState, null, null, profile);

            // The entity returned by Add is the one saved and passed to raw usage, so usage refers
            // to the stored record.
            VMConfigData newVMConfigDataPersisted = vConnectRepo.VMConfigDatas.Add(new VMConfigData(newVMConfigData));
            vConnectRepo.SaveChanges();

            // Runs only after SaveChanges, so raw usage is recorded for a config that already
            // exists in the repository.
            RawUsageHelper.AddRawUsageForNewConfigs(vConnectRepo, new[] { newVMConfigDataPersisted });
        }

        /// <summary>
        /// Returns null when no SpfVmCloud record has this subscription and name, or when its
        /// connection is not found. Otherwise it wraps the first match's connection.
        /// </summary>
        public static SpfVmCloudConnection GetSpfConnection(IVConnectRepository vConnectRepo, string vConnectSubscriptionId, string vMName)
        {
            VMConfigData vMConfigInfo = vConnectRepo.VMConfigDatas.FirstOrDefault(v => v.SubscriptionId == vConnectSubscriptionId && v.VMName == vMName && v.ConnectionType == ConnectionTypeEnum.SpfVmCloud);

            if (vMConfigInfo != null)
            {
                var spfConnection = vConnectRepo.PlatformConnections.FirstOrDefault(v => v.ConnectionId == vMConfigInfo.ConnectionId);
                if (spfConnection != null)
                {
                    return new SpfVmCloudConnection(spfConnection);
                }
            }

            return null;
        }

        /// <summary>
        /// The repository is created here and disposed in the finally block even when the script
        /// fails or an early return is taken.
        /// </summary>
        public static void HyperVPostRestorationTasks(IVConnectRepositoryFactory vConnectRepoFactory, VMConfigData newVM, BackupRestorePointIn backupRestorePoint,
            string backupServerUsername, string backupServerPassword, ConnectionTypeEnum backupConnectionType,
            VMCloudConnectionDetailsIn vmCloudConnectionDetailsIn, bool isCSV2Sync)
        {
            ScriptExecutionTask<ScriptResult> task;
            var vmName = backupRestorePoint.NewVirtualMachineName;

            ScriptServerInfo scriptServerInfo = null;

            IVConnectRepository vconnectRepo = vConnectRepoFactory.Create();
            try
            {
                var cmd = new SCVMM_AfterVMRestoredHyperV(vmName, backupServerUsername, backupServerPassword, backupRestorePoint.HyperVCloudId, vmCloudConnectionDetailsIn);

                // Non-Veeam backups run the script on the VMM server with the credentials from the
                // connection details. Veeam backups use server info looked up by the backup
                // connection id.
                if (backupConnectionType != Public.Contracts.ConnectionTypeEnum.Veeam)
                {
                    scriptServerInfo = new ScriptServerInfo(vmCloudConnectionDetailsIn.VMMServerName, vmCloudConnectionDetailsIn.VMMServerUsername, vmCloudConnectionDetailsIn.VMMServerPassword);
                }
                else
                {
                    scriptServerInfo = ServerInfoFactory.GetInstance(vConnectRepoFactory).GetVeeamServerInfo(backupRestorePoint.BackupConnectionId);
                }

                task = new ScriptExecutionTask<ScriptResult>(cmd, scriptServerInfo);
                // Blocks until the queued script finishes; the result carries success, message and
                // exception.
                var result = task.QueueAndWaitForCompletion();

                if (!result.IsSuccess)
                {
                    var message = string.Format(SelbeLix.WAP.VConnect.Resource.CommonString.RestorePostScriptFailed, result.Message);
                    ThrowError(backupRestorePoint, result, message);
                }

                // Without CSV2 sync, the work ends once the script succeeds.
                if (!isCSV2Sync)
                {
                    return;
                }
                //Sync new VM in BackupConnection to VConnect
                PlatformConnectionData dataplaneConnectionData = null;
                if (newVM != null)
                {
                    dataplaneConnectionData = vconnectRepo.PlatformConnections.FirstOrDefault(v => v.ConnectionId == newVM.ConnectionId);
                }

                // With no new VM or no matching platform connection, there is nothing to sync.
                if (dataplaneConnectionData == null)
                    return;

                VMInfo dataPlaneVMInfo = null;
                var dataPlaneConnectionProvider = GetSpfVmCloudConnectionProvider(vConnectRepoFactory, dataplaneConnectionData);
                // Blocks on the provider call through Result and looks the machine up by its new
                // name, under the connection owner tenant.
                dataPlaneVMInfo = DataMapper.Map<VMInfoOut, VMInfo>(dataPlaneConnectionProvider.GetVirtualMachine(vmCloudConnectionDetailsIn.ConnectionOwnerTenantId, "", null, 0, backupRestorePoint.NewVirtualMachineName).Result);
                // The provider's unique id becomes the VM id used in the synced record.
                dataPlaneVMInfo.VMId = dataPlaneVMInfo.UniqueId;

                // The connection owner tenant id is passed as the subscription id, so duplicate
                // detection in SyncRestoredNewVm is scoped to that tenant.
                SyncRestoredNewVm(vconnectRepo, dataPlaneVMInfo, vmCloudConnectionDetailsIn.ConnectionOwnerTenantId, backupRestorePoint, dataplaneConnectionData, newVM as VMConfigData, null);

            }
            finally
            { vconnectRepo?.Dispose(); }
        }

        /// <summary>
        /// Always throws. The user sees errMessage, while the logged data adds the restore point
        /// and the script's exception.
        /// </summary>
        public static void ThrowError(BackupRestorePointIn backupRestorePoint, ExecutionTaskResult result, string errMessage)
        {

            string dataToLog = string.Format(SelbeLix.WAP.VConnect.Resource.CommonString.RestorePostScriptLog, errMessage, backupRestorePoint.ToString(), result.Exception);

            throw new SelbeLixOpError(errMessage, dataToLog);
        }

        public static SpfVmCloudConnectionProvider GetSpfVmCloudConnectionProvider(IVConnectRepositoryFactory vConnectRepositoryFactory, PlatformConnectionData connection)
        {
            return new SpfVmCloudConnectionProvider(connection, vConnectRepositoryFactory, vConnectRepositoryFactory, true);
        }
    }
}
