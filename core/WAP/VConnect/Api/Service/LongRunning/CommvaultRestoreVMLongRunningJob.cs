/*
 * Runs a Commvault virtual machine restore as a long-running job and then brings the restored VM
 * back into the platform's records. Execute blocks on one async flow whose path depends on the VM
 * platform and the restore mode. That flow can run a quota check for synced VMs, then the
 * Commvault restore itself, then either VMware folder and resource-pool migration with record sync
 * or Hyper-V post-restoration tasks. RestoreVmAsync gathers the browse data set, subclient, last
 * job time and pseudo-client host from the Commvault client, submits an XML restore request and
 * waits for the Commvault job. Each step opens its own repository from the shared factory, and
 * success is reported only after all steps return, while any exception is logged and rethrown.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity.Core;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Task = System.Threading.Tasks.Task;
using System.Web;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.Api.Extensions;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.Backups;
using SelbeLix.WAP.VConnect.Common;
using SelbeLix.WAP.VConnect.Common.Service.RestoreVM;
using SelbeLix.WAP.VConnect.DataContracts.Backups;
using SelbeLix.WAP.VConnect.DataContracts.Backups.Commvault.XmlRequests;
using SelbeLix.WAP.VConnect.DataContracts.Commvault;
using SelbeLix.WAP.VConnect.DataContracts.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.DataContracts.VM;
using SelbeLix.WAP.VConnect.Persistence.Sql.Repositories;
using SelbeLix.WAP.VConnect.Platforms.Commvault;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using SelbeLix.WAP.VConnect.Public.Contracts.VSphere;
using Newtonsoft.Json;
using SelbeLix.WAP.VConnect.DataContracts.Backups.Commvault.JsonResponses;
using SelbeLix.WAP.VConnect.Platforms.CommVault;
using SimpleClient.Providers;
using SelbeLix.WAP.Common;
using SimpleClient;

namespace SelbeLix.WAP.VConnect.Api.Service.LongRunning
{
    /// <summary>
    /// Holds the restore request and target-host details captured once at construction; every step
    /// of Execute reads them, and only HyperVRestore writes into the restore request.
    /// </summary>
    internal class CommvaultRestoreVMLongRunningJob : LongRunningJobBase
    {
        private readonly BackupRestorePointIn _restoreInfo;
        private readonly ConnectionTypeEnum _connType;
        private readonly string _restoreHost;
        private readonly string _userName;
        private readonly VMCloudConnectionDetailsIn _toCloudInfo;
        private readonly bool _isSyncVM;
        private readonly string _callLogId;

        public CommvaultRestoreVMLongRunningJob(
            IVConnectRepositoryFactory repositoryFactory,
            string subscriptionId,
            BackupRestorePointIn restoreInfo,
            string ownerUserId,
            ConnectionTypeEnum connType,
            BackupRestorePointHostInfo restoreHostInfo,
            string callLogId)
            : base(repositoryFactory, subscriptionId, ownerUserId)
        {
            // Any connection type other than Commvault is rejected here, before any job work
            // starts.
            if (connType != ConnectionTypeEnum.Commvault)
                throw new InvalidOperationException("Invalid Connection Type for " + connType);

            _restoreInfo = restoreInfo;
            _connType = connType;
            // The host info supplies the user name passed to the restore sub-task, the cloud
            // details used by Hyper-V post-restoration, and the flag that turns quota checks on.
            _restoreHost = restoreHostInfo.ServerName;
            _userName = restoreHostInfo.UserName;
            _toCloudInfo = restoreHostInfo.VMCloudServerInfo;
            _isSyncVM = restoreHostInfo.IsSyncVM;
            _callLogId = callLogId;
        }

        protected override void Execute()
        {
            // Blocks the job thread until the whole async restore finishes; an exception rethrown
            // below surfaces from Wait wrapped in an AggregateException.
            Task.Run(async () =>
            {
                try
                {
                    string successStatus;
                    // Restore mode is compared after lower-casing, so "New" or "NEW" also takes
                    // the out-of-place path, while the platform values below must match exactly.
                    var isNewRestore = _restoreInfo.RestoreMode.ToLower() == "new";
                    switch (_restoreInfo.VMPlatform)
                    {
                        case "VMWARE":
                            if (isNewRestore)
                            {
                                // Quota is checked before the Commvault restore is submitted; the
                                // check does nothing unless the VM is synced.
                                PreRestoreTasks(ConnectionTypeEnum.VSphere, "Executing Pre restore Tasks");
                                await RestoreVmAsync();
                                // The new name is passed so that the copy Commvault created is the
                                // VM moved and recorded.
                                RestoreVMwareVm(_restoreInfo.NewVirtualMachineName);
                                successStatus = "Restore Overwrite Successful";
                            }
                            else
                            {
                                await RestoreVmAsync();
                                // In-place restores migrate the VM under its original name.
                                RestoreVMwareVm(_restoreInfo.VirtualMachineName);
                                successStatus = "Restore VM new location Successful";
                            }
                            break;
                        case "Hyper-V":
                            if (isNewRestore)
                            {
                                PreRestoreTasks(ConnectionTypeEnum.SpfVmCloud, "Executing Pre restore Tasks");
                                await RestoreVmAsync();
                                HyperVRestore();
                                successStatus = "Restore Overwrite Successful";
                            }
                            else
                            {
                                await RestoreVmAsync();
                                // In-place Hyper-V restores run no post-restoration tasks after
                                // the Commvault job.
                                successStatus = "Restore VM new location Successful";
                            }
                            break;
                        default:
                            throw new SelbeLixOpError("Invalid platform: " + _restoreInfo.VMPlatform);
                    }
                    // Reached only when every step above returned without throwing; the call log
                    // is then updated with false.
                    LongRunningJobs.JobSucceeded(JobId, successStatus);
                    new CallLogsRepository((VConnectDataContext)this._repositoryFactory.Create()).UpdateCallLog(_callLogId, false);
                }
                catch (Exception e)
                {
                    // Logs the failure, and the rethrow makes the job itself fail through Wait.
                    this.HandleUnobservedExceptions(e);
                    throw;
                }
            }).Wait();
        }

        private void PreRestoreTasks(ConnectionTypeEnum connectionType, string actionMessage)
        {
            // Only synced VMs get a quota check; for any other VM this returns at once.
            if (!_isSyncVM)
                return;

            using (var argRepos = _repositoryFactory.Create())
            {
                // The lookup always filters on SpfVmCloud whatever connectionType is passed, and
                // FirstOrDefault can yield null, which is handed to CheckQuota as is.
                var vmConfigData = argRepos.VMConfigDatas.FirstOrDefault(r =>
                    r.SubscriptionId == subscriptionId &&
                    r.VMName == _restoreInfo.VirtualMachineName &&
                    r.ConnectionType == ConnectionTypeEnum.SpfVmCloud);
                RestoreVMHelper.CheckQuota(argRepos, vmConfigData, subscriptionId, connectionType, actionMessage);
            }
        }

        private void RestoreVMwareVm(string vmName)
        {
            using (var repository = this._repositoryFactory.Create())
            {
                // Matches on the original VM name with no connection-type filter and takes the
                // first record; its details give the vSphere connection, resource pool, folder and
                // root path used below.
                var vmConfigData = repository.VMConfigDatas.FirstOrDefault(r =>
                    r.SubscriptionId == subscriptionId &&
                    r.VMName == _restoreInfo.VirtualMachineName);
                var commvaultHelper = VirtualMachineDetailsHelper.GetVMDetails(vmConfigData);
                var vSphere = new VSphereConnectionData(repository.GetPlatformConnection(commvaultHelper.ConnectionId));

                var vMListToMigrate = new VMListToMigrate();
                // Owner and subscription form the resource pool name, e.g. owner "u1" and
                // subscription "s1" give "u1-s1".
                var resourcePoolName = $"{ownerUserId}-{subscriptionId}";
                vMListToMigrate.VMDetailsList.Add(new VMDetails
                {
                    ResourcePoolName = resourcePoolName,
                    VMList = new List<string> { vmName },
                    IsMigrateToFolderAndRP = true
                });
                var migrateVMs = new MigrateVMsToFolders(vSphere, vMListToMigrate, null);
                var additionalSettings = repository.GetAdditionalSettings();
                var scriptExecutionResult = ScriptExecutionHelper.ExecuteScriptOperation<ScriptResult>(this._repositoryFactory, migrateVMs, additionalSettings);
                // A failed migration script aborts the job before any record of a new VM is
                // written.
                if (!scriptExecutionResult.IsSuccess)
                {
                    throw new SelbeLixOpError("failed to sync restored vm");
                }

                // Only out-of-place restores create a VM whose details must be recorded, so only
                // they look it up afterwards.
                if (_restoreInfo.RestoreMode.ToLower() == "new")
                {
                    var extendedConnection = repository.GetVSphereConnection(commvaultHelper.ConnectionId);
                    var vmLocation = new VMwareVMLocation(commvaultHelper.ResourcePoolName, commvaultHelper.FolderName, commvaultHelper.RootFolderPath);
                    var vSphereClient = new VSphereClient(extendedConnection,
                        vmLocation);
                    var sourceConnectionOtherDetails = new PlatformConnectionData(extendedConnection);
                    var statusVmInfo = vSphereClient.GetVMInfo(_restoreInfo.NewVirtualMachineName);

                    // If the restored VM cannot be read, no record is synced and no error is
                    // raised.
                    if (statusVmInfo.IsSuccess)
                    {
                        var resultVmInfo = statusVmInfo.GetResult<VMInfo>();
                        // Location details are stored as indented JSON; only vmFolderPath comes
                        // from the restored VM, the rest from the original VM's configuration.
                        var otherDetailsJson = JsonConvert.SerializeObject(new Dictionary<string, string>
                            {
                                {"resourcePoolName", commvaultHelper.ResourcePoolName},
                                {"folderName", commvaultHelper.FolderName},
                                {"vmFolderPath", resultVmInfo.VMPathName},
                                {"rootFolderPath", vmLocation.RootFolderPath}
                            }
                            , Newtonsoft.Json.Formatting.Indented);
                        RestoreVMHelper.SyncRestoredNewVm(repository, resultVmInfo, subscriptionId, _restoreInfo, sourceConnectionOtherDetails, vmConfigData, otherDetailsJson, ownerUserId);
                    }
                }
            }
        }

        /// <summary>
        /// Runs the Hyper-V post-restoration tasks for the restored VM.
        /// </summary>
        private void HyperVRestore()
        {
            // Runs only for out-of-place Hyper-V restores, after the Commvault job has completed.
            using (var repository = _repositoryFactory.Create())
            {
                var vmConfigData = repository.VMConfigDatas.FirstOrDefault(r =>
                        r.SubscriptionId == subscriptionId &&
                        r.VMName == _restoreInfo.VirtualMachineName &&
                        r.ConnectionType == ConnectionTypeEnum.SpfVmCloud);
                var spfConnection = RestoreVMHelper.GetSpfConnection(repository, subscriptionId, _restoreInfo.VirtualMachineName);
                // The SPF VMM cloud id is written onto the shared restore request before the call
                // below, which receives it only through _restoreInfo.
                _restoreInfo.HyperVCloudId = spfConnection.VmmCloudId;
                // Receives the factory rather than this repository, together with the cloud
                // details and sync flag captured at construction.
                RestoreVMHelper.HyperVPostRestorationTasks(_repositoryFactory, vmConfigData, _restoreInfo, subscriptionId, ownerUserId,
                    ConnectionTypeEnum.Commvault, _toCloudInfo, _isSyncVM);
            }
        }

        private CommvaultConnectionIn GetCloudInfo()
        {
            using (var repository = _repositoryFactory.Create())
            {
                // Two lookups: the backup connection's own ConnectionId loads the connection from
                // which CommvaultConnectionIn, with its web console URL and credentials, is built.
                var commvaultConnection = repository.GetPlatformConnection(_restoreInfo.BackupConnectionId);
                var connection = repository.GetPlatformConnection(((IConnection)commvaultConnection).ConnectionId);
                return new CommvaultConnectionIn(connection);
            }
        }

        /// <summary>
        /// Browses the subclient, gathers the client, commcell, host and last job time, then
        /// submits the restore and waits for it.
        /// </summary>
        /// <summary>
        /// Logs an error raised inside the job's restore task; the caller rethrows it so the job fails.
        /// </summary>
        private void HandleUnobservedExceptions(Exception e)
        {
            EventLogLogger.LogError("Commvault restore job {0} failed: {1}", JobId, e);
        }

        private async Task RestoreVmAsync()
        {
            var subclientId = _restoreInfo.SubClientId.ToString();
            //Get Cloud info
            var cloudInfo = GetCloudInfo();
            var commvaultClient = new CommvaultClient(cloudInfo.WebConsoleUrl, cloudInfo.UserName, cloudInfo.Password);

            //Get Browse Response
            var browseResponses = await commvaultClient.BrowseSubclientAsync(subclientId, "\\");
            // Browsing starts at the root path; only the first response is inspected, and any
            // message on it counts as failure, reporting the first message's error text.
            if (browseResponses.BrowseResponses[0].Messages != null)
            {
                var errorMessage = browseResponses.BrowseResponses[0].Messages[0].ErrorMessage;
                throw new SelbeLixOpError("BrowseSubclientAsync failed with " + errorMessage);
            }
            var browseResult = browseResponses.BrowseResponses[0].BrowseResult.DataResultSet;

            // The first data set that is not a pseudo client supplies both the browse data and the
            // source CommCell id.
            var myDataSet = browseResult.FirstOrDefault(ds => ds.NodeProperties.PseudoClient == false);
            var commCellId = myDataSet.AdvancedData.SourceCommServer.CommCellId.ToString();

            //Get SubClient
            var subclientResponse = await commvaultClient.GetSubClientAsync(subclientId);
            // The first subclient properties entry provides the entity plus the client name and id
            // used for the restore client.
            var entity = subclientResponse.SubClientProperties[0].SubClientEntity;
            var clientName = entity.ClientName;
            var clientId = entity.ClientId.ToString();

            //Get Last backup Time
            var response = await commvaultClient.GetBackupJobPropAsync(_restoreInfo.Id);
            // The last update time of the backup job identified by _restoreInfo.Id is passed on as
            // a string to the sub-task.
            var jobInfo = response.Jobs[0].JobSummary;
            var jobLastUpateTime = jobInfo.LastUpdateTime.ToString();

            //GetClientId
            var behaviouralResponse = await commvaultClient.GetCommvaultClientsAsync();
            // The host name of the first pseudo client becomes both the restore client host and
            // the sub-task host.
            var host = behaviouralResponse.VsPseudoClientsList.FirstOrDefault(client => client.PseudoClient == true).Client.HostName;

            var restoreVm = _restoreInfo.VirtualMachineName;
            var vmType = string.Empty;
            // Out-of-place restores require a non-blank new name and are marked OutPlace;
            // otherwise the original name is restored and marked InPlace.
            if (_restoreInfo.RestoreMode.ToLower() == "new")
            {
                if (string.IsNullOrWhiteSpace(_restoreInfo.NewVirtualMachineName))
                    throw new SelbeLixOpError("New Virtual Machine name can't be null");

                restoreVm = _restoreInfo.NewVirtualMachineName;
                vmType = "OutPlace";
            }
            else
            {
                restoreVm = _restoreInfo.VirtualMachineName;
                vmType = "InPlace";
            }

            var restoreSubTaskArgs = new CommvaultRestoreSubTaskArgs
            {
                BrowseDataSet = myDataSet,
                SubClientEntity = entity,
                NewVmName = restoreVm,
                HostName = host,
                JobUpdatedTime = jobLastUpateTime,
                CommcellId = commCellId,
                InPlaceValue = vmType,
                UserName = _userName,
                VMCloudServerInfo = this._toCloudInfo
            };

            // Task-level values are fixed strings here; the mode chosen above reaches the request
            // only through NewVmName and InPlaceValue in restoreSubTaskArgs.
            var restoreTask = new RestoreTask("OutPlace", "None", "InPlace", cloudInfo.UserName);

            var restoreClient = new RestoreClient(clientId, clientName, host);
            var restoreAssociations = new RestoreAssociations(restoreClient, entity, commCellId);
            // Builds the sub-tasks asynchronously from the gathered arguments, the same client and
            // the connection details.
            var restoreSubTask = await CommvaultRestoreSubTaskHelpers.ConstructRestoreSubTasks(restoreSubTaskArgs, commvaultClient, cloudInfo);
            var restoreReq = new CommvaultRestoreXmlReq(new RestoreTaskInfo(restoreTask, restoreAssociations, restoreSubTask));

            var res = await commvaultClient.RestoreVmAsync(restoreReq);
            // Only the first returned job id is waited on, and the wait is synchronous, so this
            // async method holds its thread until WaitForJobCompletion returns.
            CommvaultJobStatus.WaitForJobCompletion(commvaultClient, res.JobIds[0]);
        }
    }
}
