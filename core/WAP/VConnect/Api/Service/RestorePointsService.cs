/*
 * Serves a subscription's backup restore points and the restore and delete operations on them,
 * choosing a branch by the ConnectionType of the backup platform connection. GetRestorePoints
 * collects the subscription's connections plus the backup connection itself.
 * GetBackupRestorePointsForSubscription then fetches points once per distinct backup connection
 * id, from stored resource configs, from a queued script, or from the Commvault client, and the
 * merged list is de-duplicated. RestoreVM and Delete first write a call log entry and pass its
 * TrackingId down, so a failing branch can mark that same entry as failed before rethrowing. Each
 * public method opens its own repository from the factory and disposes it when it returns.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading.Tasks;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.Common.PowerShell;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.Backups;
using SelbeLix.WAP.VConnect.Api.Backups.Objects;
using SelbeLix.WAP.VConnect.Api.Backups.Results;
using SelbeLix.WAP.VConnect.Api.Backups.ScriptCommands;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.Api.Data.ResourceConfigs;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.Api.Service.LongRunning;
using SelbeLix.WAP.VConnect.Api.Service.Misc;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.Common.Service.RestoreVM;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.Backups;
using SelbeLix.WAP.VConnect.DataContracts.Backups.Commvault.JsonResponses;
using SelbeLix.WAP.VConnect.DataContracts.Commvault;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.DataContracts.SystemCenter;
using SelbeLix.WAP.VConnect.DataContracts.Veeam;
using SelbeLix.WAP.VConnect.Persistence.Sql.Repositories;
using SelbeLix.WAP.VConnect.Platforms.Commvault;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
namespace SelbeLix.WAP.VConnect.Api.Service
{
    /// <summary>
    /// Keeps only the repository factory, so no database context is shared between calls; every
    /// public method creates and disposes its own repository.
    /// </summary>
    public class RestorePointsService : AbstractService
    {
        private readonly IVConnectRepositoryFactory _repositoryFactory;
        /// <summary>
        /// isAdmin goes to AbstractService. The factory is also handed to ServerInfoFactory and to
        /// the long-running restore jobs, which open their own repositories from it.
        /// </summary>
        public RestorePointsService(IVConnectRepositoryFactory repositoryFactory, bool isAdmin) : base(isAdmin)
        {
            _repositoryFactory = repositoryFactory;
        }
        /// <summary>
        /// Builds one connection info per subscription connection, each tagged with the same
        /// backupConnectionId, so the fetch step sees that id many times but queries it once. The
        /// method contains no await, so the whole fetch runs on the caller's thread before the task
        /// is returned.
        /// </summary>
        public async Task<List<BackupRestorePointOut>> GetRestorePoints(string subscriptionId, int backupConnectionId)
        {
            using (var repository = _repositoryFactory.Create())
            {
                var subConnections = repository.GetSubscriptionConnectionInfos(subscriptionId);
                var backupRestorePointConnectionInfo = new List<BackupRestorePointConnectionInfo>();
                foreach (var subConnection in subConnections)
                {
                    backupRestorePointConnectionInfo.Add(new BackupRestorePointConnectionInfo()
                    {
                        BackupConnectionId = backupConnectionId,
                        ConnectionId = subConnection.ConnectionId,
                        ConnectionType = subConnection.ConnectionType,
                    });
                }

                //check and add VMCloud connections if missing , VMCloud backups are provides by default
                CheckSetAndAddVMCloudConnectionsIfMissing(backupRestorePointConnectionInfo, repository, backupConnectionId);

                // Points sharing CreationTimeUtc, VMPlatform and JobName collapse to the first one
                // seen. For example, two points for the same job at the same instant on the same
                // platform become one, and output order follows first appearance.
                return GetBackupRestorePointsForSubscription(backupRestorePointConnectionInfo, subscriptionId, repository).GroupBy(o => new {o.CreationTimeUtc, o.VMPlatform, o.JobName }).Select(o => o.First()).ToList();
            }
        }
        /// <summary>
        /// Looks up the backup connection itself and registers it with BackupJobHelper using its
        /// HyperV and VMCloud flags. It then appends that connection as a VMCloud entry without
        /// checking the list, and repeats of the same backup id are absorbed later because fetching
        /// skips ids already used.
        /// </summary>
        private static void CheckSetAndAddVMCloudConnectionsIfMissing(List<BackupRestorePointConnectionInfo> backupRestorePointConnectionInfo, IVConnectRepository repository, int backupConnectionId)
        {
            // The backup connection id is used as the ConnectionId here, so the appended entry has
            // ConnectionId equal to backupConnectionId.
            PlatformConnectionData vmCloudConnection = repository.PlatformConnections.FirstOrDefault(c => c.ConnectionId == backupConnectionId);

            // Every type other than Veeam is read as Commvault connection details.
            if (vmCloudConnection.ConnectionType == ConnectionTypeEnum.Veeam)
            {
                var connectionDetails = new VeeamBackupConnectionIn(vmCloudConnection);
                BackupJobHelper.AddVMCloudBackupConnectionId(connectionDetails.IsHyperVBackupsEnabled, connectionDetails.IsVMCloudBackupsEnabled, backupConnectionId, vmCloudConnection.ConnectionId);
            }
            else
            {
                var connectionDetails = new CommvaultConnectionIn(vmCloudConnection);
                BackupJobHelper.AddVMCloudBackupConnectionId(connectionDetails.IsHyperVBackupsEnabled, connectionDetails.IsVMCloudBackupsEnabled, backupConnectionId, vmCloudConnection.ConnectionId);
            }

            backupRestorePointConnectionInfo.Add(new BackupRestorePointConnectionInfo()
            {
                BackupConnectionId = backupConnectionId,
                ConnectionId = vmCloudConnection.ConnectionId,
                ConnectionType = vmCloudConnection.ConnectionType,
                IsVMCloudBackupConnection = true,

            });
        }

        /// <summary>
        /// Entries from GetRestorePoints all carry one BackupConnectionId, so
        /// usedBackupConnectionIds lets the first entry do the fetch and later entries add nothing.
        /// Any exception raised inside, including the invalid-type error, is rethrown with
        /// ErrorFetchingRestorePoint prefixed to its message.
        /// </summary>
        private List<BackupRestorePointOut> GetBackupRestorePointsForSubscription(List<BackupRestorePointConnectionInfo> subscriptionConnectionids, string subscriptionId, IVConnectRepository repository)
        {
            List<BackupRestorePointOut> backupRestorePoints = new List<BackupRestorePointOut>();
            try
            {
                List<int> usedBackupConnectionIds = new List<int>();
                foreach (var connectionInfo in subscriptionConnectionids)
                {
                    List<BackupRestorePointOut> restorePoints;
                    var backupConnectionId = connectionInfo.BackupConnectionId;
                    // The connection is loaded and parsed before the used-id check, so this runs
                    // for every entry, not only the first one per backup id.
                    var platformConnection = repository.GetPlatformConnection(backupConnectionId);
                    // The repository name is read through the Veeam output type whatever the
                    // connection type is; only the script path below uses it.
                    var repoName = (new VeeamBackupConnectionOut(platformConnection)).BackupRepository;
                    if (!usedBackupConnectionIds.Contains(backupConnectionId))
                    {
                        switch (platformConnection.ConnectionType)
                        {
                            case ConnectionTypeEnum.Veeam:
                                // Once restore points are migrated they are read from stored
                                // resource configs, and the script on the backup server is not
                                // run.
                                if (repository.IsRestorePointsMigrated())
                                {
                                    restorePoints = GetDBBackedUpRestorePoints(repository, subscriptionId,
                                        backupConnectionId);
                                }
                                else
                                {
                                    restorePoints = GetVeeamRestorePoints(subscriptionId, backupConnectionId, repoName);

                                }
                                usedBackupConnectionIds.Add(backupConnectionId);
                                break;
                            case ConnectionTypeEnum.Commvault:

                                restorePoints = GetCommvaultRestorePoints(subscriptionId, backupConnectionId, repository);
                                usedBackupConnectionIds.Add(backupConnectionId);
                                break;
                            default:
                                // This error is caught below, so the caller sees
                                // ErrorFetchingRestorePoint followed by this message.
                                throw new SelbeLixOpError(VConnectResource.ConnectionIsNotValid);

                        }
                        backupRestorePoints.AddRange(restorePoints);
                    }
                }

            }
            catch (Exception e)
            {

                throw new SelbeLixOpError(VConnectResource.ErrorFetchingRestorePoint + e.Message);
            }
            return backupRestorePoints;
        }

        /// <summary>
        /// Turns each RestorePoint resource config of the subscription that sits on this backup
        /// connection into one output point. A config without custom properties still yields a
        /// point, with only the subscription, connection, name and config id filled in.
        /// </summary>
        private List<BackupRestorePointOut> GetDBBackedUpRestorePoints(IVConnectRepository repository, string subscriptionId, int backUpConnectionId)
        {

            // The helper service is created with isAdmin false and works on the caller's
            // repository.
            var backupResourceConfigs = new ResourceConfigsService(false).GetResourceConfigs(subscriptionId,
                    ResourceConfigType.RestorePoint, repository)
                .Where(x => x.ConnectionId == backUpConnectionId);
            var restorePointList = new List<BackupRestorePointOut>();
            foreach (var backupResourceConfig in backupResourceConfigs)
            {
                var krestorePoint = new BackupRestorePointOut()
                {
                    SubscriptionId = backupResourceConfig.SubscriptionId,
                    BackupConnectionId = backupResourceConfig.ConnectionId,
                    BackupConnectionType = backupResourceConfig.ConnectionType,
                    Name = backupResourceConfig.ResourceName,
                    ResourceConfigId = backupResourceConfig.Id,
                };


                if (!string.IsNullOrEmpty(backupResourceConfig.CustomPropertiesString))
                {
                    // The restore point detail fields are read from the config's custom properties
                    // through BackupRestorePointInfo.
                    var backupDetails = new BackupRestorePointInfo(backupResourceConfig);
                    DateTime tmpVal;
                    // When CreationTimeUtc does not parse, TryParse leaves tmpVal at
                    // DateTime.MinValue, and that value is what the point receives.
                    DateTime.TryParse(backupDetails.CreationTimeUtc, out tmpVal);
                    {
                        krestorePoint.Id = backupDetails.RestorePointId;
                        krestorePoint.VMPlatform = backupDetails.VMPlatform;
                        krestorePoint.JobName = backupDetails.JobName;
                        krestorePoint.JobFullName = backupDetails.JobFullName;
                        backupDetails.JobId = backupDetails.JobId;
                        krestorePoint.VirtualMachine = backupDetails.VirtualMachine;
                        krestorePoint.CreationTimeUtc = tmpVal;
                        krestorePoint.ApproxSize = backupDetails.ApproxSize;
                        krestorePoint.EffectiveMemoryMb = backupDetails.EffectiveMemoryMb;
                        krestorePoint.State = backupDetails.State;
                        krestorePoint.Type = backupDetails.Type;
                    }

                }
                restorePointList.Add(krestorePoint);
            }

            return restorePointList;
        }

        /// <summary>
        /// Runs the GetBackupJobRestorePoints script for the subscription and repository name on
        /// the server that ServerInfoFactory resolves for this connection, and blocks until the
        /// script completes.
        /// </summary>
        private List<BackupRestorePointOut> GetVeeamRestorePoints(string subscriptionId, int backupConnectionId, string reponame)
        {
            var restorePoints = new List<BackupRestorePointOut>();

            var removeRestorePointScript = new GetBackupJobRestorePoints(subscriptionId, reponame);
            var scriptServerInfo = ServerInfoFactory.GetInstance(_repositoryFactory).GetVeeamServerInfo(backupConnectionId);
            var removeResultTask = new ScriptExecutionTask<BackupJobRestorePointsResult>(removeRestorePointScript, scriptServerInfo);
            var taskResult = removeResultTask.QueueAndWaitForCompletion();
            // A failed script throws with its own message, and
            // GetBackupRestorePointsForSubscription adds its prefix.
            if (!taskResult.IsSuccess)
            {
                throw new SelbeLixOpError(taskResult.Message);
            }
            // Each returned job entry is stamped with the connection id before mapping, because
            // the mapper builds the output points from it. SelectMany flattens the points for each
            // entry into one list.
            var restorePointLists = ((ScriptResult<List<BackupJobRestorePoint>>)removeResultTask.GetResult(taskResult)).Details;
            foreach (var restorePointList in restorePointLists)
            {
                restorePointList.BackupConnectionId = backupConnectionId;
            }
            return restorePointLists.SelectMany(restorePoint => BackupRestorePointsMapper.Map(restorePoint, subscriptionId)).ToList();
        }

        /// <summary>
        /// Builds a client from the stored web console url and credentials and loads all backup
        /// jobs. The async call is blocked on through Task.Run(...).Result, so a failure arrives as
        /// an AggregateException, which the caller's catch rewraps.
        /// </summary>
        private static List<BackupRestorePointOut> GetCommvaultRestorePoints(string subscriptionId, int backupConnectionId, IVConnectRepository repository)
        {
            var restorePoints = new List<BackupRestorePointOut>();
            var commvaultConnection = new CommvaultConnection(repository.GetPlatformConnection(backupConnectionId));
            var commvaultClient = new CommvaultClient(commvaultConnection.WebConsoleUrl, commvaultConnection.UserName, commvaultConnection.Password);
            var getJobsResponse = System.Threading.Tasks.Task.Run(async () => await commvaultClient.GetAllBackupJobsAsync()).Result;

            // Only jobs whose backup set name starts with the subscription's job name prefix
            // belong to it. Jobs with no subclient or no backup set name are dropped before the
            // prefix test.
            var backupPrefix = BackupJobFormats.GetJobNamePrefix(subscriptionId);
            var jobs = getJobsResponse.Jobs.Where(j => j.JobSummary.SubClient != null && j.JobSummary.SubClient.BackupsetName != null && j.JobSummary.SubClient.BackupsetName.StartsWith(backupPrefix)).ToList();
            // One dictionary is passed to every mapper call in the loop, so whatever it holds
            // carries over from one job to the next.
            var addedVMs = new Dictionary<string, CommvaultEntity>();

            foreach (var job in jobs)
            {
                var subClientId = job.JobSummary.SubClient.SubClientId.ToString();
                var rp = BackupJobObjectMapper.CommvaultSubClientPropertiesMapper(commvaultClient, job, backupConnectionId, subClientId, subscriptionId, addedVMs, repository);
                // A null result from the mapper adds nothing for that job.
                if (rp != null)
                {
                    restorePoints.AddRange(rp);
                }
            }

            return restorePoints;
        }

        /// <summary>
        /// Builds host info for the connection named by connectionId, with fields chosen by its
        /// type. VCenter uses the host url and user name, SpfVmCloud copies the full SPF and VMM
        /// details, Veeam uses the SPF url and user from its VMCloud server info, and Commvault
        /// passes its VMCloud server info whole.
        /// </summary>
        private static BackupRestorePointHostInfo GetSyncVMManagementConnectionServer(IVConnectRepository repository, int connectionId)
        {
            BackupRestorePointHostInfo backupRestorePointHostInfo = null;
            var connection = repository.PlatformConnections.FirstOrDefault(c => c.ConnectionId == connectionId);
            var connectionType = connection.ConnectionType;
            switch (connectionType)
            {
                case ConnectionTypeEnum.VCenter:
                    {
                        var connectionDetails = new VSphereConnectionData(connection);
                        backupRestorePointHostInfo = new BackupRestorePointHostInfo(connectionDetails.HostServerUrl, connectionDetails.UserName);
                        break;
                    }
                case ConnectionTypeEnum.SpfVmCloud:
                    {
                        var connectionDetails = new SpfVmCloudConnection(connection);
                        backupRestorePointHostInfo = new BackupRestorePointHostInfo(new VMCloudConnectionDetailsIn()
                        {
                            SPFServerUrl = connectionDetails.SpfServerUrl,
                            SPFServerUsername = connectionDetails.SpfUserName,
                            SPFServerPassword = connectionDetails.SpfPassword,
                            VMMServerName = connectionDetails.VmmStampName,
                            VMMServerUsername = connectionDetails.VmmStampUserName,
                            VMMServerPassword = connectionDetails.VmmStampPassword,
                            VmmStampId = connectionDetails.VmmStampId
                        });
                        // Of the four branches, only SpfVmCloud marks the host as a sync VM.
                        backupRestorePointHostInfo.IsSyncVM = true;
                        break;
                    }
                case ConnectionTypeEnum.Veeam:
                    {
                        var connectionDetails = new VeeamBackupConnectionIn(connection);
                        backupRestorePointHostInfo = new BackupRestorePointHostInfo(connectionDetails.VMCloudServerInfo.SPFServerUrl, connectionDetails.VMCloudServerInfo.SPFServerUsername);
                        break;
                    }
                case ConnectionTypeEnum.Commvault:
                    {
                        var connectionDetails = new CommvaultConnectionIn(connection);
                        backupRestorePointHostInfo = new BackupRestorePointHostInfo(connectionDetails.VMCloudServerInfo);
                        break;
                    }
                default:
                    // Other connection types throw instead of returning null host info.
                    throw new SelbeLixOpError(VConnectResource.ConnectionIsNotValid);
            }
            return backupRestorePointHostInfo;
        }

        /// <summary>
        /// The permission is checked and a call log is written before the branch is chosen, so
        /// every request that passes the permission check leaves a log entry. Its TrackingId ties
        /// later failure updates to that entry. Types other than Veeam and Commvault return null.
        /// </summary>
        public async Task<LongRunningJobInfo> RestoreVM(string subscriptionId, BackupRestorePointIn restorePointIn, string userNameFromContext)
        {
            using (var repository = _repositoryFactory.Create())
            {
                // The mode is lowered before it is compared. Any value that does not then equal
                // Inplace counts as an alternate restore, both for the permission check and for
                // the log title.
                var restoreModeMessage = restorePointIn.RestoreMode.ToLower() == RestoreModeType.Inplace ? VConnectModule.Backups_InplaceRestore : VConnectModule.Backups_AlternateRestore;
                var operationTitle = restorePointIn.RestoreMode.ToLower() == RestoreModeType.Inplace ? VConnectResource.BackupRestoreVMInplaceOperationTitle : VConnectResource.BackupRestoreVMAlternateOperationTitle;
                SubscriptionPermissionsHelper.CheckOperationPermission(repository, subscriptionId, restoreModeMessage);
                var callLog = new CallLogsRepository((VConnectDataContext)repository)
                    .AddCallLog(subscriptionId, userNameFromContext, operationTitle,
                        restorePointIn.VirtualMachineName);
                // The branch is chosen from the backup connection's type. The Commvault path later
                // resolves its host details from restorePointIn.ConnectionId, which is a separate
                // field.
                var connectionType = repository.GetPlatformConnection(restorePointIn.BackupConnectionId).ConnectionType;
                switch (connectionType)
                {
                    case ConnectionTypeEnum.Veeam:
                        return RestoreVeeamVM(repository, subscriptionId, restorePointIn, userNameFromContext,
                            callLog.TrackingId);
                    case ConnectionTypeEnum.Commvault:
                        return await RestoreCommvaultVM(repository, subscriptionId, restorePointIn, userNameFromContext, callLog.TrackingId);
                    default:
                        return null;
                }
            }
        }

        /// <summary>
        /// The restore job runs as the subscription's AdminId, falling back to the calling user
        /// when the subscription is not found or its admin id is empty. Start returns the job info.
        /// On any failure the call log is marked failed with the message, and the error is rethrown
        /// with ErrorBackupRestoreVM prefixed.
        /// </summary>
        private LongRunningJobInfo RestoreVeeamVM(IVConnectRepository repositories, string subscriptionId,
            BackupRestorePointIn restorePointIn, String userName, string trackingId)
        {
            try
            {
                var subscription = repositories.Subscriptions.FirstOrDefault(s => s.SubscriptionId == subscriptionId);
                string tenantAdminId = null;

                if (subscription != null)
                {
                    tenantAdminId = subscription.AdminId;
                }

                if (String.IsNullOrEmpty(tenantAdminId))
                {
                    tenantAdminId = userName;
                }

                return new VeeamRestoreVMLongRunningJob(_repositoryFactory, subscriptionId, restorePointIn, tenantAdminId,
                    ConnectionTypeEnum.Veeam, trackingId).Start();
            }
            catch (Exception ex)
            {
                new CallLogsRepository((VConnectDataContext) repositories).UpdateCallLog(trackingId, true,
                    ex.Message);
                throw new SelbeLixOpError(VConnectResource.ErrorBackupRestoreVM + ex.Message);
            }
        }

        /// <summary>
        /// Host details are resolved before the try, so an invalid connection type throws from
        /// GetSyncVMManagementConnectionServer without updating the call log. Unlike the other
        /// restore path, the job is started with the calling user rather than the subscription
        /// admin.
        /// </summary>
        private async Task<LongRunningJobInfo> RestoreCommvaultVM(IVConnectRepository repositories, string subscriptionId, BackupRestorePointIn restorePointIn, String userName, string trackingId)
        {
            var serverDetails = GetSyncVMManagementConnectionServer(repositories, restorePointIn.ConnectionId);
            try
            {
                return new CommvaultRestoreVMLongRunningJob(_repositoryFactory, subscriptionId, restorePointIn,
                    userName,
                    ConnectionTypeEnum.Commvault, serverDetails, trackingId).Start();
            }
            catch (Exception ex)
            {
                new CallLogsRepository((VConnectDataContext)repositories).UpdateCallLog(trackingId, true,
                    ex.Message);
                throw new SelbeLixOpError(VConnectResource.ErrorBackupRestoreVM + ex.Message);
            }
        }

        /// <summary>
        /// Logs the removal first, and only the Veeam branch goes on to delete. Commvault and other
        /// types throw with the logged entry left as it was.
        /// </summary>
        public OperationResultOut Delete(string subscriptionId, RestorePointIn input, string userName)
        {
            using (var repository = _repositoryFactory.Create())
            {
                var callLog = new CallLogsRepository((VConnectDataContext)repository)
                    .AddCallLog(subscriptionId, userName, VConnectResource.RemoveRestorePointOperationTitle,
                        input.VMName);
                var backUpConnectionType = repository.GetPlatformConnection(input.BackupConnectionId).ConnectionType;
                switch (backUpConnectionType)
                {
                    case ConnectionTypeEnum.Veeam:
                        return RemoveVeeamRestorePoint(repository, subscriptionId, input, userName,
                            callLog.TrackingId);
                    case ConnectionTypeEnum.Commvault:
                        throw new SelbeLixOpError(VConnectResource.ErrorRestorePointDelettionNotSupported);
                    default:
                        throw new SelbeLixOpError(VConnectResource.ConnectionIsNotValid);
                }
            }
        }

        private bool CheckRestorePointRemovalEligibility(string subscriptionId, RestorePointIn input)
        {
            var backupRestorePoints =
                Task.Run(
                    async () => await GetRestorePoints(subscriptionId, input.BackupConnectionId))
                    .Result;
            if (!backupRestorePoints.Any())
            {
                return true;
            }
            var resotorePointIds = backupRestorePoints.Select(x => int.Parse(x.Id)).ToList().Contains(int.Parse(input.RestorePointId));
            if (resotorePointIds)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Runs RemoveBackupJobRestorePoint for the job, the VM and the point id on the
        /// connection's script server, and waits for it to finish. The point's resource config is
        /// updated only after the script has succeeded and its counts show a clean removal.
        /// </summary>
        private OperationResultOut RemoveVeeamRestorePoint(IVConnectRepository repository, string subscriptionId,
            RestorePointIn input, String userName, string trackingId)
        {
            var removeRestorePointScript = new RemoveBackupJobRestorePoint(input.JobName, input.VMName,
                input.RestorePointId);
            var scriptServerInfo =
                ServerInfoFactory.GetInstance(_repositoryFactory).GetVeeamServerInfo(input.BackupConnectionId);
            var removeResultTask =
                new ScriptExecutionTask<RemoveBackupJobRestorePointResult>(removeRestorePointScript, scriptServerInfo);
            var taskResult = removeResultTask.QueueAndWaitForCompletion();

            var result = ((ScriptResult<RemoveBackupJobRestorePointResultDetail>)removeResultTask.GetResult(taskResult)).Details;
            var callLogRepository =new CallLogsRepository((VConnectDataContext)repository);
            // A script failure is the only outcome that marks the call log as failed. The
            // count-based errors below throw without touching the log.
            if (!taskResult.IsSuccess)
            {
                callLogRepository.UpdateCallLog(trackingId, true,
                    taskResult.Message);
                throw new SelbeLixOpError(VConnectResource.ErrorBackupRestoreVM + taskResult.Message);
            }
            // Worked cases: TotalCount 1 with FailedCount 0 succeeds; TotalCount 2 with
            // FailedCount 1 throws ErrorRestorePointDelettion; TotalCount 0 throws
            // CannotFindRestorePointError, whatever FailedCount is.
            if (result.TotalCount != 0)
            {
                if (result.FailedCount == 0)
                {
                    callLogRepository.UpdateCallLog(trackingId, false);
                    var obj = new ResourceConfigsService(false);
                    var restoreResourceConfigs = obj.GetResourceConfig(input.ResourceConfigId, repository);
                    // On success the resource config named by input.ResourceConfigId goes back to
                    // Ready and Created through the same repository. The call log has already been
                    // closed as successful by this point.
                    obj.UpdateResourceConfigOpStatus(restoreResourceConfigs, ResourceConfigOperationStatus.Ready,
                        ResourceConfigState.Created, repository);
                    return new OperationResultOut()
                    {
                        IsSuccess = true
                    };
                }
                throw new SelbeLixOpError(VConnectResource.ErrorRestorePointDelettion);

            }
            throw new SelbeLixOpError(VConnectResource.CannotFindRestorePointError);
        }
    }
}
