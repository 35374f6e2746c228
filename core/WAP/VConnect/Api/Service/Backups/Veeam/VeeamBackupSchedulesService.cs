/*
 * Keeps Veeam backup schedules and restore points in step between a Veeam server and the resource
 * config records in the database. Work on the server runs as queued scripts, and every such call
 * follows the same order: build a script context, resolve the server info, queue and wait, throw
 * SelbeLixOpError when IsSuccess is false, then read the result details. Schedules can be listed
 * from stored records alone or fetched live and mapped to output objects. The two sync methods fit
 * each returned item to a subscription by the subscription id parsed from its job name, create or
 * update its record, and mark stored records with no matching server item as Missing. The class
 * has no fields, and each method creates the services it uses.
 */
using SelbeLix.WAP.Common;
using SelbeLix.WAP.Common.PowerShell;
using SelbeLix.WAP.Common.PowerShell.PsHost;
using SelbeLix.WAP.VConnect.Api.Backups.Objects;
using SelbeLix.WAP.VConnect.Api.Backups.Results;
using SelbeLix.WAP.VConnect.Api.Backups.ScriptCommands;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.Api.Data.ResourceConfigs;
using SelbeLix.WAP.VConnect.Api.License;
using SelbeLix.WAP.VConnect.Api.Service.Misc;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.Backups;
using SelbeLix.WAP.VConnect.Common.Service.RestoreVM;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.Backups;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.DataContracts.ResourceConfig;
using SelbeLix.WAP.VConnect.DataContracts.Veeam;
using SelbeLix.WAP.VConnect.Persistence.Sql.Data.ResourceGroups;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Web;

namespace SelbeLix.WAP.VConnect.Api.Service.Backups.Veeam
{
    /// <summary>
    /// Holds no state, so instance and static members behave the same whichever way they are
    /// reached.
    /// </summary>
    class VeeamBackupSchedulesService
    {
        public VeeamBackupSchedulesService()
        {
        }

        #region Veeam Backup Schedules

        /// <summary>
        /// Builds schedule outputs only from stored BackupSchedule records of this subscription
        /// whose ConnectionId equals backupConnectionId, without contacting the Veeam server. A
        /// record with empty custom properties keeps only its base fields, no schedule Id, and
        /// empty VM and session lists.
        /// </summary>
        public List<BackupScheduleOut> GetVeeamBackupSchedulesFromDB(IVConnectRepositoryFactory repoFactory, string id, int backupConnectionId, IVConnectRepository repo)
        {
            // Backup job
            BackupScheduleOut backupScheduleOut;
            List<BackupScheduleOut> backupSchedules = new List<BackupScheduleOut>();
            ResourceConfigsService resoucreConfigService = new ResourceConfigsService(false);
            List<ResourceConfigData> resConfigList = resoucreConfigService.GetResourceConfigs(id, ResourceConfigType.BackupSchedule, repo)
                .Where(resCfg => resCfg.ConnectionId == backupConnectionId).ToList();
            foreach (ResourceConfigData res in resConfigList)
            {
                backupScheduleOut = new BackupScheduleOut()
                {
                    SubscriptionId = res.SubscriptionId,
                    BackupConnectionId = res.ConnectionId,
                    BackupConnectionType = res.ConnectionType,
                    Name = res.ResourceName,
                    Status = res.OperationStatus.ToString(),
                    ResourceConfigId = res.Id,
                    FullName = BackupJobFormats.GetJobName(res.ResourceName, res.SubscriptionId),
                    Details = new BackupScheduleDetailsOut()
                    {
                        VirtualMachines = new List<BackupVirtualMachineOut>(),
                        BackupSessions = new List<BackupSessionOut>()
                    }
                };
                // Runs a repository query for every record with the same arguments, so every
                // schedule in the result gets an equal list of associated connections.
                backupScheduleOut.AssociatedConnectionsInfo = GetAssociatedConnectionsInfo(id, backupConnectionId, repo);

                // Get data from backup config DB table
                if (!string.IsNullOrEmpty(res.CustomPropertiesString))
                {
                    var backupConfig = new BackupScheduleInfo(res);
                    List<BackupVirtualMachineOut> virtualMachines = new List<BackupVirtualMachineOut>();
                    if (backupConfig.VirtualMachines != null)
                    {
                        // The virtual machines are kept as a JSON string in the custom properties;
                        // when that string is null the list stays empty rather than null.
                        virtualMachines = JsonConvert.DeserializeObject<List<BackupVirtualMachineOut>>(backupConfig.VirtualMachines);
                    }
                    DateTime time;
                    // On a schedule time that cannot be parsed, TryParse leaves time at
                    // DateTime.MinValue, so ScheduleTime ends up as MinValue instead of raising an
                    // error.
                    DateTime.TryParse(backupConfig.ScheduleTime, out time);
                    if (!string.IsNullOrEmpty(backupConfig.NextRunTime))
                    {
                        // Unlike the schedule time, a non-empty next run time is parsed strictly,
                        // so malformed text throws a FormatException and the whole listing fails.
                        backupScheduleOut.NextRunTime = DateTime.Parse(backupConfig.NextRunTime);
                    }
                    backupScheduleOut.Id = backupConfig.ScheduleId;
                    backupScheduleOut.VMPlatform = backupConfig.VMPlatform;
                    backupScheduleOut.LastRun = backupConfig.LastRun;
                    backupScheduleOut.RetentionPoints = backupConfig.RetentionPoints;
                    backupScheduleOut.ScheduleFreq = backupConfig.ScheduleFreq;
                    backupScheduleOut.ScheduleTime = time;
                    backupScheduleOut.ScheduleDayDesc = backupConfig.ScheduleDayDesc;
                    backupScheduleOut.ScheduleDayOfWeek = backupConfig.ScheduleDayOfWeek;
                    backupScheduleOut.ScheduleWeekOfMonth = backupConfig.ScheduleWeekOfMonth;
                    backupScheduleOut.Details.VirtualMachines = virtualMachines;
                }
                backupSchedules.Add(backupScheduleOut);
            }
            return backupSchedules;
        }

        /// <summary>
        /// Fetches the live job list for one subscription from the Veeam server and maps each job
        /// to a schedule output with its VMs, sessions and last result. The associated connections
        /// are loaded once before the loop and then filtered for each job by its VM platform.
        /// </summary>
        public List<BackupScheduleOut> GetVeeamBackupSchedules(IVConnectRepositoryFactory repoFactory, string id, int backupConnectionId, IVConnectRepository repo, string shortId)
        {
            List<ConnectionBasicInfo> connectionsInfo = GetAssociatedConnectionsInfo(id, backupConnectionId, repo);

            // The context takes both the subscription id and shortId, unlike the sync method,
            // which builds it from shortId alone.
            GetBackupJobExtended ctx = new GetBackupJobExtended(id, shortId);
            ScriptServerInfo si = VeeamHelpers.GetVeeamServerInfo(repoFactory, backupConnectionId);
            var task = new ScriptExecutionTask<BackupJobExtendedCollectionResult>(ctx, si);
            // Blocks the calling thread until the queued script has finished on the server.
            var result = task.QueueAndWaitForCompletion();
            if (!result.IsSuccess)
                throw new SelbeLixOpError("GetVeeamBackupSchedules failed: " + result.Message);

            var jobs = task.GetResult(result).Details;

            List<BackupScheduleOut> backupJobs = new List<BackupScheduleOut>();
            BackupJobDetailsMapper mapper = new BackupJobDetailsMapper();
            foreach (BackupJobExtended job in jobs)
            {
                // Sets the connection id on each returned job before it is mapped, since the
                // script result is not relied on to carry it.
                job.BackupConnectionId = backupConnectionId;
                BackupScheduleOut temp = mapper.MapOne(job, id);
                // GetBackupVMs throws for a platform it does not know, so one such job fails the
                // whole listing. It also uses a fresh repository from the factory instead of repo.
                temp.Details.VirtualMachines = GetBackupVMs(repoFactory.Create(), temp.VMPlatform, id, job.JobObjects);
                List<BackupSessionOut> backupSessions = BackupJobSessionMapper.Map(id, job.BackupSessions);
                temp.Details.BackupSessions = backupSessions;
                temp.LastFailureReason = job.LastResult;

                // Keeps only the connections that fit this job's platform. For example, a job on
                // VMPlatformAzure gets only the Cloudian entries.
                temp.AssociatedConnectionsInfo = GetAssociatedConnectionsInfo(connectionsInfo, temp.VMPlatform);
                temp.BackupConnectionType = ConnectionTypeEnum.Veeam;

                backupJobs.Add(temp);
            }

            return backupJobs;
        }

        /// <summary>
        /// Lists connections that are enabled for provisioning, linked to the subscription and tied
        /// to backupConnectionId, then appends the VM cloud backup connections. A link is tied in
        /// one of two ways. If the subscription link has a stored list of backup connection ids,
        /// that list must contain backupConnectionId. If it has no such list, backup must be
        /// enabled in the additional settings for the link's connection type and the system-created
        /// Veeam connection must have backupConnectionId.
        /// </summary>
        private static List<ConnectionBasicInfo> GetAssociatedConnectionsInfo(string subscriptionID, int backupConnectionId, IVConnectRepository repo)
        {
            List<ConnectionBasicInfo> result = new List<ConnectionBasicInfo>();
            var subscriptionConnections = repo.SubscriptionConnections.Include("Connection")
                .Where(sc => sc.SubscriptionId == subscriptionID && sc.Connection.IsEnabledForProvisioning).ToList();

            foreach (SubscriptionConnectionsData sc in subscriptionConnections)
            {
                ConnectionBasicInfo item = new ConnectionBasicInfo(sc.Connection);
                string cusTags = sc.GetCustomProperty(BackupConstants.BACKUP_CONNECTIONS_KEY_NAME);
                if (string.IsNullOrEmpty(cusTags))
                {
                    bool backupEnabled = BackupJobHelper.IsBackupEnabledInAdditionalSettings(repo, sc.ConnectionType);
                    if (backupEnabled)
                    {
                        // Picks the first Veeam connection created by the system user. If there is
                        // none, a link with no stored ids is never added.
                        PlatformConnectionData connection = repo.PlatformConnections.FirstOrDefault(pc =>
                            (int)pc.ConnectionType == (int)ConnectionTypeEnum.Veeam &&
                            pc.CreatedByUser == CommonConsts.SystemUser);
                        if (connection != null && connection.ConnectionId == backupConnectionId)
                        {
                            // Contains goes by ConnectionBasicInfo's equality, so it skips an item
                            // that already counts as equal to one in the list.
                            if (!result.Contains(item))
                            {
                                result.Add(item);
                            }
                        }
                    }
                }
                else
                {
                    // The property holds a JSON array of connection ids. For example, "[3,7]" with
                    // backupConnectionId 7 adds the connection, and with 5 it does not.
                    List<int> connectionIds = JsonConvert.DeserializeObject<List<int>>(cusTags);
                    if (connectionIds.Contains(backupConnectionId))
                    {
                        if (!result.Contains(item))
                        {
                            result.Add(item);
                        }
                    }
                }
            }

            var backupConnections = repo.PlatformConnections.Where(pc => (int)pc.ConnectionType == (int)ConnectionTypeEnum.Veeam
                            || (int)pc.ConnectionType == (int)ConnectionTypeEnum.Cloudian).ToList(); //only need the backup connections
            {
                // These entries are appended after the loop and outside the Contains check, so
                // they appear whatever the subscription's links are.
                List<ConnectionBasicInfo> vmCloudbackupConnections = BackupJobHelper.GetVMCloudBackupConnectionsInfo(repo);
                result.AddRange(vmCloudbackupConnections);
                return result;
            }
        }

        /// <summary>
        /// Filters the connections by VM platform. VMPlatformHyperV keeps the Veeam connections,
        /// VMPlatformAzure keeps the Cloudian ones, and any other value gives an empty list.
        /// </summary>
        private static List<ConnectionBasicInfo> GetAssociatedConnectionsInfo(List<ConnectionBasicInfo> list, string backupSoft)
        {
            List<ConnectionBasicInfo> result = new List<ConnectionBasicInfo>();
            if (backupSoft == HyperVConsts.VMPlatformHyperV)
            {
                result.AddRange(list.Where(a => a.ConnectionType == ConnectionTypeEnum.Veeam));
            }
            else if (backupSoft == HyperVConsts.VMPlatformAzure)
            {
                var temp = list.Where(a => a.ConnectionType == ConnectionTypeEnum.Cloudian);
                result.AddRange(temp);
            }
            return result;
        }

        /// <summary>
        /// Picks the job object mapper by the platform string. VMPlatformHyperV goes to MapVMware
        /// and VMPlatformAzure goes to MapHyperV. Any other value, including null, throws
        /// SelbeLixOpError, which aborts the caller's loop.
        /// </summary>
        public static List<BackupVirtualMachineOut> GetBackupVMs(IVConnectRepository repo, string backupSoft, string subId, List<BackupJobObject> jobObjects)
        {
            if (backupSoft == HyperVConsts.VMPlatformHyperV)
            {
                return BackupJobObjectMapper.MapVMware(repo, subId, jobObjects);
            }
            else if (backupSoft == HyperVConsts.VMPlatformAzure) //Veeam HyperV
            {
                return BackupJobObjectMapper.MapHyperV(repo, subId, jobObjects);
            }
            else
            {
                throw new SelbeLixOpError("Backup software unknown: " + backupSoft);
            }
        }

        #endregion Veeam Backup Schedules

        #region Common Methods

        /// <summary>
        /// Runs the enable or disable script for one job. It writes the outcome to the call log
        /// first, then, on success, sets the stored status to Enabled or Disabled with state
        /// Created. A failure throws after logging and leaves the stored status as it was.
        /// </summary>
        public static OperationResultOut EnableDisableVeeamBackupSchedule(IVConnectRepositoryFactory repoFactory, IVConnectRepository repo, bool enable, BackupScheduleIn backupScheduleIn, List<string> callerChain)
        {
            EnableBackupJob ctx = new EnableBackupJob(backupScheduleIn.JobName, backupScheduleIn.JobId, enable);
            ScriptServerInfo si = VeeamHelpers.GetVeeamServerInfo(repoFactory, backupScheduleIn.BackupConnectionId);
            var task = new ScriptExecutionTask<ScriptResult>(ctx, si);
            var result = task.QueueAndWaitForCompletion();
            if (!result.IsSuccess)
            {
                CreateBackupJobBase.UpdateCallLogData(repo, callerChain, true, result.Message);
                // Picks the command name only for the error text, so the message says which action
                // failed.
                string enableString = enable == true ? VeeamHelpers.EnableBackupScheduleCmd : VeeamHelpers.DisableBackupScheduleCmd;
                throw new SelbeLixOpError(string.Format("EnableDisableVeeamBackupSchedule failed: {0} backup schedule {1}, MSG: {2}", enableString, backupScheduleIn.JobName, result.Message));
            }
            // The success entry is written before the database update, so if the update throws,
            // the call log still shows success.
            CreateBackupJobBase.UpdateCallLogData(repo, callerChain, false);

            //Update ResourcConfigs opstatus
            ResourceConfigOperationStatus opStatus = enable ? ResourceConfigOperationStatus.Enabled :
                  ResourceConfigOperationStatus.Disabled;
            // A ResourceConfigId of 0 means the caller has no stored record, so only the server
            // side changes.
            if (backupScheduleIn.ResourceConfigId != 0)
            {
                ResourceConfigsService resConfigService = new ResourceConfigsService(false);
                ResourceConfigData resCfg = resConfigService.GetResourceConfig(backupScheduleIn.ResourceConfigId, repo);
                resConfigService.UpdateResourceConfigOpStatus(resCfg, opStatus, ResourceConfigState.Created, repo);
            }

            return new OperationResultOut() { IsSuccess = true };
        }

        /// <summary>
        /// Returns the schedule infos of every subscription stored for this connection. Records
        /// with empty custom properties are skipped. The record id and subscription id are set on
        /// each info, and the sync uses both to match jobs and count them per subscription.
        /// </summary>
        public static List<BackupScheduleInfo> GetBackupConfigsCustomProperties(IVConnectRepository repo, int connectionId)
        {
            List<BackupScheduleInfo> backupConfigs = new List<BackupScheduleInfo>();

            ResourceConfigsService resoucreConfigService = new ResourceConfigsService(false);
            List<ResourceConfigData> resConfigList = resoucreConfigService.GetResourceConfigsByType(ResourceConfigType.BackupSchedule, repo)
                .Where(resCfg => resCfg.ConnectionId == connectionId).ToList();
            foreach (ResourceConfigData res in resConfigList)
            {
                if (!string.IsNullOrEmpty(res.CustomPropertiesString))
                {
                    BackupScheduleInfo backupInfo = new BackupScheduleInfo(res);
                    backupInfo.ResourceConfigId = res.Id;
                    backupInfo.SubscriptionId = res.SubscriptionId;
                    backupConfigs.Add(backupInfo);
                }
            }
            return backupConfigs;
        }

        /// <summary>
        /// Works the same way as the schedule variant but for RestorePoint records, giving the
        /// lookup list that the restore point sync works from.
        /// </summary>
        public static List<BackupRestorePointInfo> GetRestorePointProperties(IVConnectRepository repo, int connectionId)
        {
            List<BackupRestorePointInfo> backupRPs = new List<BackupRestorePointInfo>();

            ResourceConfigsService resoucreConfigService = new ResourceConfigsService(false);
            List<ResourceConfigData> resConfigList = resoucreConfigService.GetResourceConfigsByType(ResourceConfigType.RestorePoint, repo)
                .Where(resCfg => resCfg.ConnectionId == connectionId).ToList();
            foreach (ResourceConfigData res in resConfigList)
            {
                if (!string.IsNullOrEmpty(res.CustomPropertiesString))
                {
                    BackupRestorePointInfo rpInfo = new BackupRestorePointInfo(res);
                    rpInfo.ResourceConfigId = res.Id;
                    rpInfo.SubscriptionId = res.SubscriptionId;
                    backupRPs.Add(rpInfo);
                }
            }
            return backupRPs;
        }
        #endregion Common Methods

        #region Public methods called externnally
        /// <summary>
        /// Copies a mapped schedule onto its stored record: the name when it differs, the status
        /// string turned into its enum, and the custom properties. A null record makes this a
        /// no-op.
        /// </summary>
        public static void UpdateResourceConfigBackupScheduleDetails(ResourceConfigData resCfg, BackupScheduleOut backupSchedule, IVConnectRepository repo)
        {
            if (resCfg == null) return;

            if (resCfg.ResourceName != backupSchedule.Name) resCfg.ResourceName = backupSchedule.Name;
            ResourceConfigsService resConfigService = new ResourceConfigsService(false);
            var status = BackupJobDetailsMapper.GetBackupJobStatusEnum(backupSchedule.Status);
            resConfigService.UpdateResourceConfigOpStatus(resCfg, status, ResourceConfigState.Created, repo);
            BackupScheduleInfo backupConfig = new BackupScheduleInfo(backupSchedule, resCfg.Id);
            resConfigService.UpdateResourceConfigProperties(resCfg, backupConfig, repo);
        }

        /// <summary>
        /// Sync info from Veeam to database
        /// </summary>
        public static void SyncVeeamBackupSchedules(IVConnectRepositoryFactory repoFactory, IVConnectRepository repo, int backupConnectionId, List<SubscriptionData> subs, string shortId)
        {
            // Built from shortId alone, so the script is not scoped to a single subscription, and
            // jobs are sorted into subscriptions by name below.
            GetBackupJobExtended ctx = new GetBackupJobExtended(shortId);
            // Resolves the server through ServerInfoFactory by connection id, which is a different
            // route from the one the listing method uses.
            ScriptServerInfo si = ServerInfoFactory.GetInstance(repoFactory).GetVeeamServerInfo(backupConnectionId);
            var task = new ScriptExecutionTask<BackupJobExtendedCollectionResult>(ctx, si);
            var result = task.QueueAndWaitForCompletion();
            if (!result.IsSuccess)
                throw new SelbeLixOpError(string.Format("SyncVeeamScheduleForSubscription failed on connection {0}, MSG: {1}", backupConnectionId, result.Message));

            var jobs = task.GetResult(result).Details;
            BackupJobDetailsMapper mapper = new BackupJobDetailsMapper();
            ResourceConfigsService resConfigService = new ResourceConfigsService(false);
            // Read once before the loop and never raised, so every new job is checked against the
            // same value. For example, with 10 stored jobs each check passes 11.
            int backupConnectionQuota = repo.GetTotalBackupJobsCount(ConnectionTypeEnum.Veeam);
            // Serves as the lookup for existing records, grows as new records are added, and feeds
            // both the per-subscription count and the final Missing pass.
            List<BackupScheduleInfo> backupCfgInfos = GetBackupConfigsCustomProperties(repo, backupConnectionId);
            // Non-deleted resource groups are loaded once and handed to every default group lookup
            // in the loop.
            var resourceGroups = repo.ResourceGroups.Where(rg => (int)rg.ProvisioningStatus != (int)SelbeLix.WAP.VConnect.DataContracts.ResourceGroups.ResourceGroupProvisioningStatus.Deleted).ToList();
            foreach (BackupJobExtended job in jobs)
            {
                // The subscription comes from the job name. A job whose id matches none of subs is
                // skipped, gets no record, and is not counted.
                string subId = BackupJobFormats.GetSubscriptionIdFromJobNameParts(job.Name);
                SubscriptionData sub = subs.FirstOrDefault(sb => sb.SubscriptionId == subId);
                if (sub != null)
                {
                    int backupConfigCount = backupCfgInfos.Where(id => id.SubscriptionId == subId).Count();
                    // Matches a stored record by comparing its ScheduleId with the job's Id as a
                    // string.
                    BackupScheduleInfo resCfgInfo = backupCfgInfos.FirstOrDefault(info => info.ScheduleId == job.Id.ToString());
                    BackupScheduleOut backupInfo = mapper.MapOne(job, subId);
                    // An unknown platform throws here and stops the sync partway, so jobs after it
                    // are left unsynced and the Missing pass does not run.
                    backupInfo.Details.VirtualMachines = GetBackupVMs(repo, backupInfo.VMPlatform, subId, job.JobObjects);
                    ResourceConfigData resCfg;
                    if (resCfgInfo == null)
                    {
                        // Called only for jobs with no stored record, passing the stored Veeam job
                        // total plus one.
                        VConnectLicenseManager.CheckVeeamBackupJobsQuota(backupConnectionQuota + 1);
                        // The per-subscription count covers the records that existed before the
                        // sync and those added earlier in this pass, so a subscription with a
                        // quota of 3 and 2 stored schedules accepts one new job. A quota of -1 is
                        // unlimited.
                        if (sub.TotalBackupJobsQuota != -1 && sub.TotalBackupJobsQuota <= backupConfigCount)
                        {
                            // The skipped job gets no record and is not added to backupCfgInfos,
                            // so it does not raise the per-subscription count.
                            EventLogLogger.LogError(string.Format("Quota is full. VConnect schedule sync ignored the schedule for subscription ID {0}", subId));
                            continue;
                        }

                        // New records go into the subscription's default resource group, which is
                        // created if none exists among the loaded groups.
                        ResourceGroupData rg = ResourceGroupsService.GetOrAddDefaultResourceGroup(repo, subId, resourceGroups);
                        ResourceConfigIn resCfgIn = new ResourceConfigIn()
                        {
                            ResourceName = backupInfo.Name,
                            ResourceType = ResourceConfigType.BackupSchedule,
                            SubscriptionId = subId,
                            ResourceGroupName = rg.Name,
                            ConnectionId = backupConnectionId,
                            ConnectionType = ConnectionTypeEnum.Veeam,
                            CreatedOrUpdatedByUser = CommonConsts.SystemUser
                        };
                        resCfg = resConfigService.AddResourceConfig(resCfgIn, repo);
                    }
                    else
                    {
                        resCfg = resConfigService.GetResourceConfig(resCfgInfo.ResourceConfigId, repo);
                    }
                    // Properties are written for new and existing records alike, so a stored
                    // schedule takes on the server's current settings on every sync.
                    BackupScheduleInfo backupConfig = new BackupScheduleInfo(backupInfo, resCfg.Id);
                    resConfigService.UpdateResourceConfigProperties(resCfg, backupConfig, repo);
                    // Adding the new info here lets later jobs of the same subscription count it.
                    // For example, with a quota of 3 and 2 stored schedules, the first new job
                    // sees a count of 2 and is accepted, and the second sees 3 and is skipped.
                    if (resCfgInfo == null) backupCfgInfos.Add(backupConfig);

                    // The stored status follows the status string the server reports for the job.
                    var opStatus = BackupJobDetailsMapper.GetBackupJobStatusEnum(backupInfo.Status);
                    resConfigService.UpdateResourceConfigOpStatus(resCfg, opStatus, ResourceConfigState.Created, repo);
                }
            }

            //mark as Missing for the ResourceConfigs existing in DB but not in the Veeam
            foreach (BackupScheduleInfo backupCfg in backupCfgInfos)
            {
                if (!string.IsNullOrEmpty(backupCfg.ScheduleId)) //empty if it is restorepoint type
                {
                    // Compared against every returned job, including those skipped for an unknown
                    // subscription, so such a record is not marked Missing while its job still
                    // exists.
                    BackupJobExtended bj = jobs.FirstOrDefault(p =>
                            p.Id.ToString() == backupCfg.ScheduleId);
                    if (bj == null)
                    {
                        ResourceConfigData resCfg = resConfigService.GetResourceConfig(backupCfg.ResourceConfigId, repo);
                        // A record with no matching job gets the Missing status and the Error
                        // state, but it is not deleted.
                        resConfigService.UpdateResourceConfigOpStatus(resCfg, ResourceConfigOperationStatus.Missing, ResourceConfigState.Error, repo);
                    }
                }
            }
        }

        /// <summary>
        /// Sync info from Veeam to database
        /// </summary>
        public static void SyncVeeamRestorePoints(IVConnectRepositoryFactory repoFactory, IVConnectRepository repo, int backupConnectionId, List<SubscriptionData> subs, string shortId)
        {
            // Works like the schedule sync but for restore points: there is no quota check, a
            // stored record must match both restore point id and VM name, and every matched or
            // created record is set to Existing.
            GetBackupJobRestorePoints ctx = new GetBackupJobRestorePoints(shortId);
            ScriptServerInfo si = ServerInfoFactory.GetInstance(repoFactory).GetVeeamServerInfo(backupConnectionId);
            var task = new ScriptExecutionTask<BackupJobRestorePointsResult>(ctx, si);
            var result = task.QueueAndWaitForCompletion();
            if (!result.IsSuccess)
                throw new SelbeLixOpError(result.Message);

            var jobs = task.GetResult(result).Details;
            ResourceConfigsService resConfigService = new ResourceConfigsService(false);
            List<BackupRestorePointInfo> restorePointCfgInfos = GetRestorePointProperties(repo, backupConnectionId);
            var resourceGroups = repo.ResourceGroups.Where(rg => (int)rg.ProvisioningStatus != (int)SelbeLix.WAP.VConnect.DataContracts.ResourceGroups.ResourceGroupProvisioningStatus.Deleted).ToList();
            foreach (BackupJobRestorePoint job in jobs)
            {
                // The connection id and the subscription id parsed from the job name are set on
                // the job before mapping, so the mapped output carries both.
                job.BackupConnectionId = backupConnectionId;
                string subId = BackupJobFormats.GetSubscriptionIdFromJobNameParts(job.JobName);
                job.SubscriptionId = subId;
                SubscriptionData sub = subs.FirstOrDefault(sb =>
                        sb.SubscriptionId == subId);
                if (sub != null)
                {
                    BackupRestorePointOut backupInfo = BackupRestorePointsMapper.MapOne(job, job.SubscriptionId);
                    // Matching needs both the restore point id and the VM name, so the same id
                    // with a different VM name creates a new record.
                    BackupRestorePointInfo resCfgInfo = restorePointCfgInfos.FirstOrDefault(info =>
                            info.RestorePointId == job.Id.ToString() &&
                            info.VMName == job.VirtualMachine);
                    ResourceConfigData resCfg;
                    if (resCfgInfo == null)
                    {
                        ResourceGroupData rg = ResourceGroupsService.GetOrAddDefaultResourceGroup(repo, subId, resourceGroups);
                        ResourceConfigIn resCfgIn = new ResourceConfigIn()
                        {
                            ResourceName = backupInfo.Name,
                            ResourceType = ResourceConfigType.RestorePoint,
                            SubscriptionId = subId,
                            ResourceGroupName = rg.Name,
                            ConnectionId = backupConnectionId,
                            ConnectionType = ConnectionTypeEnum.Veeam,
                            CreatedOrUpdatedByUser = CommonConsts.SystemUser
                        };
                        resCfg = resConfigService.AddResourceConfig(resCfgIn, repo);
                    }
                    else
                    {
                        resCfg = resConfigService.GetResourceConfig(resCfgInfo.ResourceConfigId, repo);
                    }
                    BackupRestorePointInfo backupConfig = new BackupRestorePointInfo(backupInfo, resCfg.Id);
                    resConfigService.UpdateResourceConfigProperties(resCfg, backupConfig, repo);
                    // Every restore point seen on the server is marked Existing with state
                    // Created, even one earlier marked Missing.
                    resConfigService.UpdateResourceConfigOpStatus(resCfg, ResourceConfigOperationStatus.Existing, ResourceConfigState.Created, repo);
                }
            }

            //mark as Missing for the ResourceConfigs existing in DB but not in the Veeam
            foreach (BackupRestorePointInfo backupCfg in restorePointCfgInfos)
            {
                // Records without a restore point id are never marked Missing.
                if (!string.IsNullOrEmpty(backupCfg.RestorePointId))
                {
                    // This pass matches by id only, so a stored record whose id is returned for
                    // another VM name is not marked Missing.
                    BackupJobRestorePoint bj = jobs.FirstOrDefault(p =>
                            p.Id.ToString() == backupCfg.RestorePointId);
                    if (bj == null)
                    {
                        ResourceConfigData resCfg = resConfigService.GetResourceConfig(backupCfg.ResourceConfigId, repo);
                        // Marks the record Missing with the Error state and keeps it in the
                        // database.
                        resConfigService.UpdateResourceConfigOpStatus(resCfg, ResourceConfigOperationStatus.Missing, ResourceConfigState.Error, repo);
                    }
                }
            }
        }
        #endregion Public methods called externnally

        /// <summary>
        /// Queries the repositories of the server described by the caller's connection object
        /// rather than a stored connection id, so it works before any connection is saved. The
        /// script's details are returned as they come.
        /// </summary>
        public List<VeeamBackupRepository> GetVeeamBackupRepositories(IVConnectRepository repo, VeeamBackupConnectionIn veeamConnObject)
        {
            GetBackupRepositories ctx = new GetBackupRepositories();
            ScriptServerInfo si = ServerInfoFactory.GetInstance(repo).GetVeeamServerInfo(veeamConnObject);
            var task = new ScriptExecutionTask<BackupServerRepositoriesResult>(ctx, si);
            var result = task.QueueAndWaitForCompletion();
            if (!result.IsSuccess)
                throw new SelbeLixOpError("GetVeeamBackupRepositories failed: " + result.Message);

            return task.GetResult(result).Details;
        }
    }
}
