/*
 * Handles backup schedules for Veeam and Commvault backup connections. It lists schedules and
 * backup connections, creates and updates schedules through long-running jobs, and runs, enables,
 * disables and deletes them. Most instance methods open their own repository from the factory,
 * read the stored platform connection and branch on its connection type. Veeam work goes through
 * script commands or the Veeam schedule service, and Commvault work goes through its client or the
 * Commvault schedule service. Create, Update, Run, enable/disable and Delete prepare call-log
 * entries for the affected VMs and later mark them as succeeded or failed. Create records a
 * resource config before starting its job and marks it deleted if anything fails, while Run and
 * Delete on Veeam move an existing resource config into Creating or Deleting status.
 */
namespace SelbeLix.WAP.VConnect.Api.Service
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using WebApi.OutputCache.Core.Cache;
    using SelbeLix.WAP.Common;
    using SelbeLix.WAP.SpfClient;
    using SelbeLix.WAP.VConnect.Api.Data;
    using SelbeLix.WAP.VConnect.Api.License;
    using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
    using SelbeLix.WAP.VConnect.ApiClient.DataContracts.Backups;
    using SelbeLix.WAP.VConnect.Api.Service.Backups;
    using SelbeLix.WAP.VConnect.Api.Service.Backups.Commvault;
    using SelbeLix.WAP.Common.PowerShell;
    using SelbeLix.WAP.Common.PowerShell.PsHost;
    using SelbeLix.WAP.Common.VConnect;
    using SelbeLix.WAP.VConnect.DataContracts;
    using SelbeLix.WAP.VConnect.DataContracts.Backups;
    using SelbeLix.WAP.VConnect.DataContracts.Backups.Commvault;
    using SelbeLix.WAP.VConnect.DataContracts.Commvault;
    using SelbeLix.WAP.VConnect.DataContracts.ResourceConfig;
    using SelbeLix.WAP.VConnect.DataContracts.Veeam;
    using SelbeLix.WAP.VConnect.Persistence.Sql.Data.Backups;
    using SelbeLix.WAP.VConnect.Platforms.Commvault;
    using SelbeLix.WAP.VConnect.Public.Contracts;
    using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
    using SelbeLix.WAP.VConnect.Api.Backups.ScriptCommands;
    using SelbeLix.WAP.VConnect.Api.Service.Backups.Veeam;
    using SelbeLix.WAP.VConnect.Api.Data.ResourceConfigs;
    using SelbeLix.WAP.VConnect.Common.Service.RestoreVM;
    using SelbeLix.WAP.VConnect.DataContracts.IRepository;
    using SelbeLix.WAP.VConnect.Persistence.Sql;
    using Newtonsoft.Json;

    /// <summary>
    /// Derives from AbstractService and passes the admin flag to its constructor. Its own state is
    /// the repository factory plus optional cache settings, so each call works on repositories it
    /// creates itself.
    /// </summary>
    public class BackupSchedulesService : AbstractService
    {
        /// <summary>
        /// Source of repository contexts. Each method creates and disposes its own context, and
        /// GetUserId opens a second one while the caller's context is still open.
        /// </summary>
        private readonly IVConnectRepositoryFactory repositoryFactory;

        /// <summary>
        /// Null when the two-argument constructor is used. It is only handed on, together with
        /// cacheKey, to the create and update long-running jobs.
        /// </summary>
        private readonly IApiOutputCache cacheProvider;

        private readonly string cacheKey;

        /// <summary>
        /// Builds the service without output cache, so cacheProvider and cacheKey stay null for any
        /// job started later.
        /// </summary>
        public BackupSchedulesService(
            IVConnectRepositoryFactory repositoryFactory,
            bool isAdmin)
            : base(isAdmin)
        {
            this.repositoryFactory = repositoryFactory;
        }

        /// <summary>
        /// Variant used when the create and update jobs should receive a cache provider and key.
        /// </summary>
        public BackupSchedulesService(
            IVConnectRepositoryFactory repositoryFactory,
            bool isAdmin,
            IApiOutputCache cacheProvider,
            string cacheKey)
            : base(isAdmin)
        {
            this.repositoryFactory = repositoryFactory;
            this.cacheProvider = cacheProvider;
            this.cacheKey = cacheKey;
        }

        /// <summary>
        /// Returns the schedules of one backup connection for a subscription. The license is
        /// checked only when the caller names a connection type; the default Unknown skips the
        /// check. The branching below uses the type stored on the connection row, not this
        /// parameter. An unlicensed feature or an unsupported stored type yields an empty list
        /// rather than an error.
        /// </summary>
        public List<BackupScheduleOut> GetBackupSchedules(
            string subscriptionId, 
            int connectionId, 
            ConnectionTypeEnum connectionType = ConnectionTypeEnum.Unknown)
        {
            // Validate for the License
            var getBackupSchedules = new List<BackupScheduleOut>();
            // For example, passing Veeam while the Veeam feature is disabled returns the empty
            // list before any repository is opened.
            if (connectionType != ConnectionTypeEnum.Unknown 
                && (VConnectLicenseManager.IsFeatureEnabled(VConnectConstants.ProductFeatures[connectionType]) == false))
            {
                return getBackupSchedules;
            }

            using (var context = this.repositoryFactory.Create())
            {
                // Get Platform Connection
                var connection = context.GetPlatformConnection(connectionId);
                var backupSchedules = new List<BackupScheduleOut>();

                // Any stored type other than Veeam or Commvault leaves the result empty.
                switch (connection.ConnectionType)
                {
                    case ConnectionTypeEnum.Veeam:
                        // Backups migrated to Db
                        var veeamBackupScheduleService = new VeeamBackupSchedulesService();
                        // Once schedules have been migrated to the database they are read from
                        // there. Otherwise they are fetched through the backup repository
                        // configured on the connection.
                        if (context.IsBackupSchedulesMigrated())
                        {
                            backupSchedules = veeamBackupScheduleService.GetVeeamBackupSchedulesFromDB(this.repositoryFactory, subscriptionId, connectionId, context);
                        }
                        else
                        {
                            // The backup repository setting is read by wrapping the connection row
                            // as a Veeam connection.
                            var backupRepository = new VeeamBackupConnectionOut(connection).BackupRepository;
                            backupSchedules = veeamBackupScheduleService.GetVeeamBackupSchedules(
                                                this.repositoryFactory,
                                                subscriptionId,
                                                connectionId,
                                                context,
                                                backupRepository);
                        }

                        break;
                    case ConnectionTypeEnum.Commvault:
                        // Check for schedules in creating state
                        var commvaultIds = context.GetBackupSchedulesInCreatingStatus(subscriptionId, connectionId);
                        // Schedules still in creating status are read from the database and placed
                        // ahead of the schedules listed from Commvault, so they appear even though
                        // Commvault is queried separately.
                        foreach (var commvaultId in commvaultIds)
                        {
                            // Id comes from the stored record's numeric Id. LastRun carries the
                            // record's creation time formatted with the default ToString of the
                            // current culture.
                            getBackupSchedules.Add(new BackupScheduleOut()
                            {
                                Id = commvaultId.Id.ToString(),
                                FullName = commvaultId.ScheduleName,
                                Name = commvaultId.ScheduleName,
                                ScheduleFreq = commvaultId.Type,
                                VMPlatform = commvaultId.VMPlatform,
                                Status = commvaultId.StatusString,
                                SubscriptionId = commvaultId.SubscriptionId,
                                LastRun = commvaultId.CreatedTime.ToString(),
                            });
                        }
                        var commvaultBackupService = new CommvaultBackupSchedulesService();
                        backupSchedules = commvaultBackupService.GetCommvaultBackupSchedules(subscriptionId, connection, context);
                        break;
                    default:
                        return getBackupSchedules;
                }

                // Commvault entries that are still being created stay first; for Veeam the list
                // was empty, so it ends up holding only the fetched schedules.
                getBackupSchedules.AddRange(backupSchedules);
            }

            return getBackupSchedules;
        }

        /// <summary>
        /// Opens a context only for the duration of the static lookup below and disposes it
        /// afterwards.
        /// </summary>
        public List<BackupConnectionBasicInfo> GetBackupConnections(string subscriptionId)
        {
            using (var context = this.repositoryFactory.Create())
            {
                return GetBackupConnectionsInfo(context, subscriptionId);
            }
        }

        /// <summary>
        /// Lists the Veeam and Commvault connections assigned to a subscription, each tagged with
        /// the subscription's id and name. Connection ids come from BackupConnectionsHelper. Ids
        /// that match no Veeam or Commvault connection are dropped.
        /// </summary>
        public static List<BackupConnectionBasicInfo> GetBackupConnectionsInfo(IVConnectRepository context, string subscriptionId)
        {
            BackupConnectionBasicInfo backupConnection;
            var backupConnections = new List<BackupConnectionBasicInfo>();
            var connectionIds = BackupConnectionsHelper.GetSubscriptionBackupConnectionIds(context, subscriptionId);

            var subscriptionSettings = context.Subscriptions.FirstOrDefault(p => p.SubscriptionId == subscriptionId);
            // All Veeam and Commvault connections are loaded into memory once, so each id below is
            // matched without another query.
            var sourceConnections = context.PlatformConnections.Where(p => p.ConnectionType == ConnectionTypeEnum.Veeam || p.ConnectionType == ConnectionTypeEnum.Commvault).ToList();
            foreach (var connection in connectionIds)
            {
                // The quota test does not depend on the loop item. A subscription with a quota of
                // 0 therefore gets an empty list however many connection ids it has.
                if (subscriptionSettings.TotalBackupJobsQuota == 0)
                {
                    continue;
                }

                var sourceConnection = sourceConnections.FirstOrDefault(c => c.ConnectionId == connection);

                if (sourceConnection != null)
                {
                    backupConnection = new BackupConnectionBasicInfo(sourceConnection);
                    backupConnection.SubscriptionId = subscriptionId;
                    backupConnection.SubscriptionName = subscriptionSettings.SubscriptionName;
                    backupConnections.Add(backupConnection);
                }
            }

            return backupConnections;
        }

        /// <summary>
        /// Collects the database-stored Veeam schedules of one backup connection across every
        /// non-deleted subscription that has backup quota. Only the Veeam database reader is used
        /// here, whatever the connection's type.
        /// </summary>
        public List<BackupScheduleOut> GetConnectionBackupSchedules(int backupConnectionId)
        {
            var getConnBackupSchedules = new List<BackupScheduleOut>();

            using (var context = this.repositoryFactory.Create())
            {
                foreach (var subscription in context.Subscriptions.Where(s => s.IsDeleted == false).ToList())
                {
                    // A quota of -1 is accepted alongside any positive quota. A quota of 0 or any
                    // other negative value skips the subscription.
                    if (subscription.TotalBackupJobsQuota >= 1 || subscription.TotalBackupJobsQuota == -1)
                    {
                            var veeamBackupScheduleService = new VeeamBackupSchedulesService();
                            var backupSchedules = veeamBackupScheduleService.GetVeeamBackupSchedulesFromDB(
                                                        this.repositoryFactory,
                                                        subscription.SubscriptionId,
                                                        backupConnectionId,
                                                        context);

                            getConnBackupSchedules.AddRange(backupSchedules);
                    }
                }
            }

            // Grouping on six fields removes duplicates: two entries that agree on Name,
            // ScheduleTime, FullName, Status, SubscriptionId and VMCloudServerInfo become one.
            // VMCloudServerInfo is compared by its own Equals. The rebuilt entry uses the name as
            // Id and carries only these six values, so fields such as ScheduleFreq or LastRun are
            // dropped.
            return getConnBackupSchedules.GroupBy(connBackupSchedules =>
                        new
                        {
                            connBackupSchedules.Name,
                            connBackupSchedules.ScheduleTime,
                            connBackupSchedules.FullName,
                            connBackupSchedules.Status,
                            connBackupSchedules.SubscriptionId,
                            connBackupSchedules.VMCloudServerInfo
                        }).Select(connBackupSchedules =>
                        new BackupScheduleOut()
                        {
                            Id = connBackupSchedules.Key.Name,
                            Name = connBackupSchedules.Key.Name,
                            ScheduleTime = connBackupSchedules.Key.ScheduleTime,
                            FullName = connBackupSchedules.Key.FullName,
                            Status = connBackupSchedules.Key.Status,
                            SubscriptionId = connBackupSchedules.Key.SubscriptionId,
                            VMCloudServerInfo = connBackupSchedules.Key.VMCloudServerInfo
                        }).ToList();
        }

        /// <summary>
        /// Creates a backup schedule. It validates license, quota and name uniqueness, records a
        /// resource config, then starts a platform-specific long-running job and returns its info.
        /// The method contains no await, so all of this runs synchronously before the returned task
        /// completes. Any failure inside the try is reported as a SelbeLixOpError prefixed with the
        /// create-failure text.
        /// </summary>
        public async Task<LongRunningJobInfo> Create(string subscriptionId, CreateBackupScheduleIn input, string userNameFromContext)
        {
            using (var context = this.repositoryFactory.Create())
            {
                // Resolved first so that the call log, the resource config and the job are
                // attributed to the subscription admin when one is recorded.
                var currentUser = this.GetUserId(subscriptionId, userNameFromContext);

                // VM names are resolved and call-log entries are written before the try block, so
                // callLogIds is available to mark them failed in the catch.
                var virtualMachines = CreateBackupJobBase.GetBackupVMNames(
                                    context,
                                    subscriptionId,
                                    input.VMPlatform,
                                    input.ConnectionId,
                                    input.VirtualMachines);
                var callLogIds = new List<string>();

                CreateBackupJobBase.AddCallLogData(context, subscriptionId, currentUser, "BackupSchedules", virtualMachines, out callLogIds);

                // The license is checked against the type given in the input, while the job chosen
                // below depends on the type stored on the connection row.
                try
                {
                    // Validate for License
                    if (VConnectLicenseManager.IsFeatureEnabled(VConnectConstants.ProductFeatures[input.BackupConnectionType]) == false)
                    {
                        throw new Exception(StringConstants.FeatureNotLicensed);
                    }

                    VConnectLicenseManager.CheckLicenseViolations();

                    var connection = context.GetPlatformConnection(input.BackupConnectionId);

                    // The count is per connection type. The quota checks below pass this count
                    // plus one, so with 9 existing jobs the check is made for 10.
                    var totalBackupJobsCount = context.GetTotalBackupJobsCount(connection.ConnectionType);

                    // The lookup that follows rejects a second schedule with the same name in this
                    // subscription's vConnect resource config group.
                    var resourceConfigService = new ResourceConfigsService(isAdmin: false);
                    // Resource config creation
                    if (resourceConfigService.GetCreatedResourceConfigByName(input.Name, subscriptionId, ResourceConfigGroups.VConnectResourceConfigGroup, ResourceConfigType.BackupSchedule, context) != null)
                    {
                        throw new SelbeLixOpError(String.Format(StringConstants.BackupScheduleExists, subscriptionId));
                    }

                    // Validation is ok. Create resource config
                    input.ResourceConfigId = this.CreateResourceConfig(input, context, resourceConfigService, subscriptionId, currentUser).Id;

                    // By this point the new resource config id has been written into input, so the
                    // job built below and the catch block can both find it.
                    LongRunningJobBase createBackupJobLongRunningJob;
                    switch (connection.ConnectionType)
                    {
                        case ConnectionTypeEnum.Commvault:
                            // The quota is checked only after the resource config exists, so a
                            // quota failure goes through the catch and marks that config deleted.
                            VConnectLicenseManager.CheckCommvaultBackupJobsQuota(totalBackupJobsCount + 1);
                            // Only the Commvault job receives the connection row; the Veeam job is
                            // built without it.
                            createBackupJobLongRunningJob = new CreateCommvaultBackupLongRunningJob(this.repositoryFactory, subscriptionId, input, currentUser, connection, this.cacheProvider, this.cacheKey, callLogIds);
                            break;
                        case ConnectionTypeEnum.Veeam:
                            VConnectLicenseManager.CheckVeeamBackupJobsQuota(totalBackupJobsCount + 1);
                            createBackupJobLongRunningJob = new CreateVeeamBackupLongRunningJob(this.repositoryFactory, subscriptionId, input, currentUser, this.cacheProvider, this.cacheKey, callLogIds);
                            break;
                        default:
                            throw new SelbeLixOpError(StringConstants.PlatformConnectionTypeInvalid);
                    }

                    return createBackupJobLongRunningJob.Start();
                }
                catch (Exception e)
                {
                    // ResourceConfigId is above zero once a config was recorded above. That config
                    // is then marked as a failed operation in Deleted state.
                    if (input.ResourceConfigId > 0)
                    {
                        var resourceConfigService = new ResourceConfigsService(isAdmin: false);
                        var resourceConfig = resourceConfigService.GetResourceConfig(input.ResourceConfigId, context);

                        resourceConfigService.UpdateResourceConfigOpStatus(resourceConfig, ResourceConfigOperationStatus.Failure, ResourceConfigState.Deleted, context);
                    }

                    // The call-log entries prepared before the try are marked failed with the
                    // exception's message.
                    CreateBackupJobBase.UpdateCallLogData(context, callLogIds, true, e.Message);
                    // Every failure, including a SelbeLixOpError thrown above, is rethrown as a
                    // new SelbeLixOpError. Its message is the create-failure text followed by the
                    // original message, and the original exception is not attached as the inner
                    // exception.
                    throw new SelbeLixOpError(StringConstants.BackupScheduleCreateFail + e.Message);
                }
            }
        }

        /// <summary>
        /// Records the resource config for a new schedule and stores its schedule settings as
        /// properties. The subscription's default resource group is ensured first, using the list
        /// of non-deleted groups. The config must be added before its properties are updated,
        /// because the update works on the config that the add returns.
        /// </summary>
        public ResourceConfigData CreateResourceConfig(
            CreateBackupScheduleIn input,
            IVConnectRepository context,
            ResourceConfigsService service,
            string subscriptionId,
            string userId)
        {
            // Resource groups whose provisioning status is Deleted are excluded before the default
            // group is looked up or added.
            var resourceGroups = context.ResourceGroups.Where(r => r.ProvisioningStatus != SelbeLix.WAP.VConnect.DataContracts.ResourceGroups.ResourceGroupProvisioningStatus.Deleted).ToList();
            ResourceGroupsService.GetOrAddDefaultResourceGroup(context, subscriptionId, resourceGroups);

            var resourceConfigInput = new ResourceConfigIn()
            {
                ResourceName = input.Name,
                ResourceType = ResourceConfigType.BackupSchedule,
                SubscriptionId = subscriptionId,
                ResourceGroupName = ResourceConfigGroups.VConnectResourceConfigGroup,
                ConnectionId = input.BackupConnectionId,
                ConnectionType = input.BackupConnectionType,
                CreatedOrUpdatedByUser = userId
            };

            var resourceConfig = service.AddResourceConfig(resourceConfigInput, context);

            // Platform, frequency, time, day of week and week of month are kept as properties on
            // the config, separate from its name and connection fields.
            var inputParams = new BackupScheduleInfo()
            {
                VMPlatform = input.VMPlatform,
                ScheduleFreq = input.SchedulingFrequency,
                ScheduleTime = input.ScheduleTime,
                ScheduleDayOfWeek = input.DayOfWeek,
                ScheduleWeekOfMonth = input.WeekOfMonth,
            };

            service.UpdateResourceConfigProperties(resourceConfig, inputParams, context);

            return resourceConfig;
        }

        /// <summary>
        /// Prefers the subscription's AdminId. A missing subscription or an empty AdminId falls
        /// back to the name taken from the caller's context, which may itself be null. It opens its
        /// own repository, separate from the one the caller already holds.
        /// </summary>
        private string GetUserId(string subscriptionId, string userNameFromContext)
        {
            string userId = null;
            using (var repo = this.repositoryFactory.Create())
            {
                var subscriptionData = repo.Subscriptions.FirstOrDefault(p => p.SubscriptionId == subscriptionId);
                userId = subscriptionData != null ? subscriptionData.AdminId : null;
            }

            if (string.IsNullOrEmpty(userId))
            {
                userId = userNameFromContext;
            }

            return userId;
        }

        /// <summary>
        /// Updates a schedule by starting a long-running update job. It validates the license,
        /// license violations and the uniqueness of a changed name first. Any failure is recorded
        /// in the call log and rethrown with the edit-failure prefix.
        /// </summary>
        public LongRunningJobInfo Update(string subscriptionId, UpdateBackupScheduleIn input, string userNameFromContext)
        {
            using (var context = this.repositoryFactory.Create())
            {
                var currentUser = this.GetUserId(subscriptionId, userNameFromContext);

                List<string> callLogIds = new List<string>();

                // Call-log entries exist only if a stored schedule with this id lists resources;
                // otherwise callLogIds stays empty.
                this.Diagnostics(context, subscriptionId, input.Id, currentUser, "BackupScheduleUpdate", out callLogIds);
                try
                {
                    // Validate for License
                    if (VConnectLicenseManager.IsFeatureEnabled(VConnectConstants.ProductFeatures[input.BackupConnectionType]) == false)
                    {
                        throw new Exception(StringConstants.FeatureNotLicensed);
                    }

                    VConnectLicenseManager.CheckLicenseViolations();

                    // If ResourceConfigId is passed, validate if name of resource already exists
                    if (input.ResourceConfigId != 0)
                    {
                        // This check runs only when the input carries a resource config id;
                        // without one the name is not validated.
                        var resourceConfigService = new ResourceConfigsService(false);
                        var resourceConfig = resourceConfigService.GetResourceConfig(input.ResourceConfigId, context);
                        // The resource name is derived from the full name. Uniqueness is checked
                        // only when it differs from the stored name, so keeping the same name
                        // never conflicts with the schedule's own config.
                        var resourceName = BackupJobFormats.GetJobNameFromJobFullNameParts(input.FullName);
                        if (resourceConfig.ResourceName != resourceName)
                        {
                            if (resourceConfigService.GetCreatedResourceConfigByName(resourceName, subscriptionId, ResourceConfigGroups.VConnectResourceConfigGroup, ResourceConfigType.BackupSchedule, context) != null)
                            {
                                throw new SelbeLixOpError(String.Format(StringConstants.BackupScheduleExists, subscriptionId));
                            }
                        }
                    }

                    // Validation is ok. Update schedule job
                    var connection = context.GetPlatformConnection(input.BackupConnectionId);

                    // The update job receives the input as given, the resolved user, the cache
                    // settings and the call-log ids.
                    var updateBackupLongRunningJob = new UpdateBackupLongRunningJob(this.repositoryFactory, subscriptionId, input, currentUser, this.cacheProvider, this.cacheKey, callLogIds);

                    return updateBackupLongRunningJob.Start();
                }
                catch (Exception e)
                {
                    CreateBackupJobBase.UpdateCallLogData(context, callLogIds, true, e.Message);

                    // As in Create, the original error is folded into the message of a new
                    // SelbeLixOpError.
                    throw new SelbeLixOpError(StringConstants.BackupScheduleEditFail + e.Message);
                }
            }
        }

        /// <summary>
        /// Returns the first VCenter subscription connection of the subscription, opening and
        /// disposing its own context. When there is none it throws an Exception whose message ends
        /// with the subscription id.
        /// </summary>
        public static ISubscriptionConnectionsData GetDefaultVCenterSubscriptionConnectionInfo(IVConnectRepositoryFactory repositoryFactory, string subscriptionId)
        {
            using (var context = repositoryFactory.Create())
            {
                var defaultConnectionInfo = context.GetSubscriptionConnectionInfos(subscriptionId, ConnectionTypeEnum.VCenter).FirstOrDefault();

                if (defaultConnectionInfo == null)
                {
                    throw new Exception(StringConstants.PlatformConnectionNotFound + subscriptionId);
                }

                return defaultConnectionInfo;
            }
        }

        /// <summary>
        /// Delegates the option lookup to CreateBackupSchedulesOptionsHelper with this service's
        /// repository factory.
        /// </summary>
        public CreateBackupScheduleOptions GetCreateBackupScheduleOptions(string subscriptionId, GetBackupCreateOptionsInput input)
        {
            return CreateBackupSchedulesOptionsHelper.GetCreateOptions(this.repositoryFactory, subscriptionId, input);
        }

        /// <summary>
        /// Lists the Veeam and Commvault connections that have both Hyper-V and VM Cloud backups
        /// enabled, each annotated with the matching SPF stamp id. Any exception, including one
        /// from the SPF call, is written to the event log, and the connections collected up to that
        /// point are returned.
        /// </summary>
        public List<VMCloudBackupConnectionBasicInfo> GetVMCloudBackupConnections()
        {
            var backupConnections = new List<VMCloudBackupConnectionBasicInfo>();
            try
            {
                List<PlatformConnectionData> connections = new List<PlatformConnectionData>();
                // The context is disposed before the loop, so the SPF calls below run without an
                // open repository.
                using (var context = this.repositoryFactory.Create())
                {
                    connections = context.PlatformConnections.Where(c => c.ConnectionType == ConnectionTypeEnum.Veeam ||
                                                                        c.ConnectionType == ConnectionTypeEnum.Commvault).ToList();
                }
                foreach (var connection in connections)
                {
                    VMCloudConnectionDetailsIn connectionDetailsIn = null;
                    VMCloudBackupConnectionBasicInfo data = null;
                    switch (connection.ConnectionType)
                    {
                        case ConnectionTypeEnum.Veeam:
                            var backupConnection = new VeeamBackupConnectionIn(connection);
                            // Both flags must be set. A connection with only Hyper-V backups
                            // enabled leaves data and connectionDetailsIn null.
                            if (backupConnection.IsHyperVBackupsEnabled && backupConnection.IsVMCloudBackupsEnabled) 
                            {
                                data = new VMCloudBackupConnectionBasicInfo(backupConnection);
                                connectionDetailsIn = backupConnection.VMCloudServerInfo;
                            }
                            break;
                        case ConnectionTypeEnum.Commvault:
                            var commvaultConnection = new CommvaultConnectionIn(connection);
                            if (commvaultConnection.IsHyperVBackupsEnabled && commvaultConnection.IsVMCloudBackupsEnabled) 
                            {
                                data = new VMCloudBackupConnectionBasicInfo(commvaultConnection);
                                connectionDetailsIn = commvaultConnection.VMCloudServerInfo;
                            }
                            break;
                    }
                    // Only connections that passed the enablement check set connection details, so
                    // the others are left out of the result.
                    if (connectionDetailsIn != null)
                    {
                        backupConnections.Add(AnnotateVmmStampId(data, connectionDetailsIn));
                    }
                }
            }
            catch (Exception ex)
            {   
                EventLogLogger.LogError(string.Format(AppMessageConstants.ErrorGetVmCloudBackupConnection, ex.ToString()));
            }

            return backupConnections;
        }

        /// <summary>
        /// Fills VmmStampId only when it is empty. It asks the SPF server for its VM cloud stamps
        /// and takes the one whose StampName equals the VMM server name; with no match the id
        /// becomes null. A new SPF client is built on each call from the connection's stored URL
        /// and credentials.
        /// </summary>
        static VMCloudBackupConnectionBasicInfo AnnotateVmmStampId(VMCloudBackupConnectionBasicInfo data, VMCloudConnectionDetailsIn vmCloudServerInfo)
        {
            if (string.IsNullOrEmpty(data.VmmStampId))
            {
                string vmmStampId = SpfClientFactory.GetSpfClient(vmCloudServerInfo.SPFServerUrl,
                                                                   vmCloudServerInfo.SPFServerUsername,
                                                                   vmCloudServerInfo.SPFServerPassword)
                                                     .GetSpfVmCloudStamps().FirstOrDefault(s => s.StampName == vmCloudServerInfo.VMMServerName)?.StampId;

                data.VmmStampId = vmmStampId;
            }
            return data;
        }

        /// <summary>
        /// Returns subscription connection entries with their backup connections, and the meaning
        /// of connectionId decides the path. For a platform connection, one entry is built from
        /// that subscription connection. For a Veeam or Commvault connection, the subscription
        /// connections of the platform chosen by vmPlatform are scanned.
        /// </summary>
        public List<SubscriptionBackupConnectionInfo> GetSubscriptionConnectionInfo(
            string subscriptionId,
            string vmPlatform,
            int connectionId,
            bool isEnabledOnly)
        {
            var backupConnections = new List<SubscriptionBackupConnectionInfo>();

            using (var context = this.repositoryFactory.Create())
            {
                var connectionDetails = context.GetPlatformConnection(connectionId);

                // In this branch vmPlatform and isEnabledOnly are not used, and the single entry
                // is built with the parameterless constructor.
                if (connectionDetails.ConnectionType != ConnectionTypeEnum.Veeam 
                    && connectionDetails.ConnectionType != ConnectionTypeEnum.Commvault)
                {
                    SubscriptionBackupConnectionInfo subscriptionBackupConnectionInfo = new SubscriptionBackupConnectionInfo();

                    // The Connection navigation property is included because
                    // GetAllBackupConnections reads it.
                    var connecction = context.SubscriptionConnections
                        .Include(BackupJobConstants.ConnectionProperty)
                        .FirstOrDefault(sc => sc.SubscriptionId == subscriptionId && sc.Connection.ConnectionId == connectionId);
                    var backupConnList = GetAllBackupConnections(subscriptionId, connecction, context);
                    subscriptionBackupConnectionInfo.BackupConnections = backupConnList;
                    backupConnections.Add(subscriptionBackupConnectionInfo);
                }
                else
                {
                    // For example, the Hyper-V platform constant selects SpfVmCloud rows and the
                    // VMware constant selects VCenter rows.
                    var platformSubConnectionType = GetPlatformSubConnectionType(vmPlatform);

                    var subscriptions = context.SubscriptionConnections
                      .Include(BackupJobConstants.ConnectionProperty).Where(sc => sc.SubscriptionId == subscriptionId
                        && sc.ConnectionType == platformSubConnectionType);

                    foreach (var connection in subscriptions)
                    {
                        // With isEnabledOnly false every row is taken. With true, only rows whose
                        // platform connection is enabled for provisioning are taken.
                        if (!isEnabledOnly || connection.Connection.IsEnabledForProvisioning)
                        { 
                            var subscriptionBackupConnectionInfo = new SubscriptionBackupConnectionInfo(
                                                                    connection,
                                                                    connection.Connection.ConnectionName);

                            var backupConnList = new List<ConnectionBasicInfo>();
                            backupConnList = GetAllBackupConnections(subscriptionId, connection, context);

                            // To pass the backupConnectionId to UI when both VMWare and Hyper-V backups are enabled in the same connection.
                            if (backupConnList.Count != 0)
                            {
                              // Only the first backup connection in the list is compared. A
                              // non-empty list whose first id differs from connectionId skips the
                              // row, while an empty list is still added. For example, if the list
                              // holds 3 then 7, the row is kept for connectionId 3 and skipped for
                              // connectionId 7.
                              if (!backupConnList[0].ConnectionId.Equals(connectionId))
                              {
                                continue;
                              }
                            }

                            subscriptionBackupConnectionInfo.BackupConnections = backupConnList;
                            backupConnections.Add(subscriptionBackupConnectionInfo);
                        }
                    }
                }
            }

            return backupConnections;
        }

        /// <summary>
        /// Works out which backup connections serve one subscription connection, keeping only those
        /// whose backup kind matches the platform.
        /// </summary>
        private static List<ConnectionBasicInfo> GetAllBackupConnections(
            string subscriptionId,
            SubscriptionConnectionsData connecction,
            IVConnectRepository context)
        {
            var platformConnection = connecction.Connection;

            var backupConnections = new List<ConnectionBasicInfo>();

            var conn = new List<int>();
            ConnectionTypeEnum backupConnectionType;

            // The backup type comes first from the platform connection's custom property. When
            // that is empty, it is Veeam only if backup is enabled in additional settings for that
            // platform type; otherwise it is Unknown.
            var backupConType = platformConnection.GetCustomProperty(ProvisioningConstants.BackupConnectionType);

            if (!string.IsNullOrEmpty(backupConType))
            {
                Enum.TryParse(backupConType, out backupConnectionType);
            }
            else
            {
                if (BackupJobHelper.IsBackupEnabledInAdditionalSettings(context, platformConnection.ConnectionType))
                {
                    backupConnectionType = ConnectionTypeEnum.Veeam;
                }
                else
                {
                    backupConnectionType = ConnectionTypeEnum.Unknown;
                }
            }

            // With an Unknown type no backup connection is looked up.
            if (backupConnectionType == ConnectionTypeEnum.Unknown) 
            {
                return backupConnections;
            }

            // The subscription connection may list backup connection ids as a JSON integer array;
            // for example "[3,7]" gives two ids.
            var backupConnectionIds = connecction.GetCustomProperty(ProvisioningConstants.BackupConnectionId);

            if (string.IsNullOrEmpty(backupConnectionIds))
            {
                // Without that list, the Veeam connection created by the system user is used as
                // the single id.
                var primaryConnection = context.PlatformConnections.FirstOrDefault(p => p.ConnectionType == ConnectionTypeEnum.Veeam && p.CreatedByUser == CommonConsts.SystemUser);
                conn.Add(primaryConnection.ConnectionId);
            }
            else
            {
                conn = JsonConvert.DeserializeObject<List<int>>(backupConnectionIds);
            }

            foreach (var backupConnectionId in conn)
            {
                // Each id is looked up on its own. The wrapper applied below depends on the type
                // decided above, not on the loaded row's own type.
                var backupConnection = context.PlatformConnections.FirstOrDefault(p => p.ConnectionId == backupConnectionId);

                // Only Veeam and Commvault are handled; any other parsed type adds nothing for the
                // id.
                switch (backupConnectionType)
                {
                    case ConnectionTypeEnum.Veeam:
                        var veeamBackupConnection = new VeeamBackupConnectionOut(backupConnection);

                        CheckBackupAvailabilityAndGetBackups(
                                     platformConnection.ConnectionType,
                                     backupConnectionId,
                                     backupConnections,
                                     veeamBackupConnection.IsVMwareBackupsEnabled,
                                     veeamBackupConnection.IsHyperVBackupsEnabled,
                                     veeamBackupConnection.ConnectionName,
                                     veeamBackupConnection.ConnectionType);
                        break;
                    case ConnectionTypeEnum.Commvault:
                        var commvaultConnection = new CommvaultConnectionOut(backupConnection);

                        CheckBackupAvailabilityAndGetBackups(
                                    platformConnection.ConnectionType,
                                    backupConnectionId,
                                    backupConnections,
                                    commvaultConnection.IsVMwareBackupsEnabled,
                                    commvaultConnection.IsHyperVBackupsEnabled,
                                    commvaultConnection.ConnectionName,
                                    commvaultConnection.ConnectionType);
                        break;
                }
            }

            return backupConnections;
        }

        /// <summary>
        /// Maps the VM platform text to the platform connection type used for subscription
        /// connections. Any text other than the two constants gives Unknown, so the caller then
        /// matches rows whose type is Unknown.
        /// </summary>
        private static ConnectionTypeEnum GetPlatformSubConnectionType(string vmPlatform)
        {
            ConnectionTypeEnum connType;

            switch (vmPlatform)
            {
                case BackupJobConstants.VmPlatformHyperv:
                    connType = ConnectionTypeEnum.SpfVmCloud;
                    break;
                case BackupJobConstants.VmPlatformVmware:
                    connType = ConnectionTypeEnum.VCenter;
                    break;
                default:
                    connType = ConnectionTypeEnum.Unknown;
                    break;
            }

            return connType;
        }

        /// <summary>
        /// Appends at most one entry to the given list, and only when the platform type matches an
        /// enabled backup kind. VCenter requires VMware backups and SpfVmCloud requires Hyper-V
        /// backups; any other platform type adds nothing. The entry carries the backup connection's
        /// id, name and type.
        /// </summary>
        public static void CheckBackupAvailabilityAndGetBackups(
            ConnectionTypeEnum connType,
            int backupConnectionId,
            List<ConnectionBasicInfo> backupConnections,
            bool isVMwareBackupsEnabled,
            bool isHyperVBackupsEnabled,
            string connectionName,
            ConnectionTypeEnum backupConnectionType)
        {
            if (connType == ConnectionTypeEnum.VCenter && isVMwareBackupsEnabled)
            {
                backupConnections.Add(new ConnectionBasicInfo(backupConnectionId, connectionName, backupConnectionType));
            }
            else if (connType == ConnectionTypeEnum.SpfVmCloud && isHyperVBackupsEnabled)
            {
                backupConnections.Add(new ConnectionBasicInfo(backupConnectionId, connectionName, backupConnectionType));
            }
        }

        /// <summary>
        /// Blocks the calling thread until DeleteSchedule finishes on a pool thread. Because Result
        /// is used, an exception thrown there reaches the caller wrapped in an AggregateException.
        /// </summary>
        public OperationResultOut Delete(string subscriptionId, BackupScheduleIn input, string userName) => 
            Task.Run(() => DeleteSchedule(subscriptionId, input, userName)).Result;

        /// <summary>
        /// Same blocking pattern as Delete, applied to RunSchedule.
        /// </summary>
        public OperationResultOut Run(string subscriptionId, BackupScheduleIn input, string userName) => 
            Task.Run(() => this.RunSchedule(subscriptionId, input, userName)).Result;

        /// <summary>
        /// Starts a full backup of one schedule right away and records the outcome in the call log.
        /// For Commvault, each subclient of the job is started in turn with awaits; for Veeam, a
        /// start-job script is queued and waited for. It returns success unless an exception is
        /// thrown.
        /// </summary>
        public async Task<OperationResultOut> RunSchedule(string subscriptionId, BackupScheduleIn input, string userName)
        {
            using (var context = this.repositoryFactory.Create())
            {
                var callLogIds = new List<string>();

                Diagnostics(context, subscriptionId, input.JobId, userName, "BackupScheduleRun", out callLogIds);

                var connection = context.GetPlatformConnection(input.BackupConnectionId);
                bool enableVMCloud = false;
                var errorMessages = string.Empty;
                var errorScheduleList = new List<string>();

                switch (connection.ConnectionType)
                {
                    case ConnectionTypeEnum.Commvault:
                        var spfScheduleClient = CommvaultHelpers.GetCommvaultClient(connection);
                        // One job id can map to several subclient ids, and each is started
                        // separately.
                        var schedulesToRun = CommvaultHelpers.GetSubClientIds(spfScheduleClient, input.JobId);

                        foreach (var scheduleToRun in schedulesToRun)
                        {
                            var response = await spfScheduleClient.StartFullBackupJobAsync(scheduleToRun);
                            // A failed start is logged, its message is appended to the collected
                            // error text, its id is remembered, and the loop goes on to the next
                            // subclient.
                            if (!string.IsNullOrEmpty(response.ErrorMessage))
                            {
                                CreateBackupJobBase.UpdateCallLogData(context, callLogIds, true, response.ErrorMessage);
                                errorMessages = string.Format("{0}{1}", errorMessages, response.ErrorMessage);
                                errorScheduleList.Add(scheduleToRun);
                                enableVMCloud = true;
                            }
                            else
                            {
                                // The error is thrown only here, when a later subclient starts
                                // successfully after an earlier failure. For subclients A, B and C
                                // where A fails and B succeeds, the exception names A and C is
                                // never started.
                                var errorSchedules = String.Join(", ", errorScheduleList);
                                if (enableVMCloud)
                                {
                                    throw new SelbeLixOpError(string.Format(StringConstants.BackupScheduleRunFail, errorSchedules, input.JobName, errorMessages));
                                }
                            }
                        }

                        // Reached when the loop threw nothing; the call log is then marked as not
                        // failed.
                        CreateBackupJobBase.UpdateCallLogData(context, callLogIds, false, null);
                        break;
                    case ConnectionTypeEnum.Veeam:
                        // Builds the script command that starts the named job as a full backup.
                        var veeamScheduleClient = new StartBackupJob(input.JobName, input.JobId, isFullBackup: true);
                        ScriptServerInfo scriptServerInfo = VeeamHelpers.GetVeeamServerInfo(this.repositoryFactory, input.BackupConnectionId);

                        //// Execute script command
                        var executionResult = new ScriptExecutionTask<ScriptResult>(veeamScheduleClient, scriptServerInfo).QueueAndWaitForCompletion();
                        // A failed script result is written to the call log and thrown with the
                        // run-failure prefix before any resource config is touched.
                        if (!executionResult.IsSuccess)
                        {
                            CreateBackupJobBase.UpdateCallLogData(context, callLogIds, true, executionResult.Message);
                            throw new SelbeLixOpError(StringConstants.BackupScheduleRunFail + executionResult.Message);
                        }

                        // After a successful start, a resource config linked to the schedule is
                        // put into Creating status with state Unknown.
                        if (input.ResourceConfigId != 0)
                        {
                            var resourceConfigService = new ResourceConfigsService(false);
                            var resourceConfig = resourceConfigService.GetResourceConfig(input.ResourceConfigId, context);

                            resourceConfigService.UpdateResourceConfigOpStatus(
                                resourceConfig,
                                ResourceConfigOperationStatus.Creating,
                                ResourceConfigState.Unknown,
                                context);
                        }

                        CreateBackupJobBase.UpdateCallLogData(context, callLogIds, false, null);
                        break;
                    default:
                        throw new SelbeLixOpError(StringConstants.BackupSchedulesNotSupported);
                }

                return new OperationResultOut
                    {
                        IsSuccess = true,
                    };
            }
        }

        /// <summary>
        /// Enables or disables a schedule. The operation text is validated before any repository is
        /// opened, so an unknown value fails without touching the database or the call log.
        /// </summary>
        public OperationResultOut OperateBackupSchedule(string subscriptionId, BackupScheduleIn input, string userName)
        {
            var isEnabling = false;

            switch (input.Operation)
            {
                case VConnectConstants.Enable:
                    isEnabling = true;
                    break;
                case VConnectConstants.Disable:
                    break;
                default:
                    throw new SelbeLixOpError(StringConstants.BackupScheduleInvalidOperation);
            }

            using (var context = this.repositoryFactory.Create())
            {
                OperationResultOut result;
                var connection = context.GetPlatformConnection(input.BackupConnectionId);
                // The Enabled or Disabled constant also serves as the operation name written to
                // the call log.
                var connectionStatus = isEnabling ? VConnectConstants.Enabled : VConnectConstants.Disabled;

                var callLogIds = new List<string>();
                this.Diagnostics(context, subscriptionId, input.JobId, userName, connectionStatus, out callLogIds);
                switch (connection.ConnectionType)
                {
                    case ConnectionTypeEnum.Commvault:
                        var commvaultConnection = new CommvaultConnection(connection);
                        // The Commvault routine runs on a pool thread and is waited for with
                        // Result. This keeps the method synchronous while the context stays open
                        // until the routine returns.
                        result = Task.Run(() => CommvaultBackupSchedulesService.EnableDisableCommvaultBackupSchedule(
                            context,
                            isEnabling,
                            input,
                            commvaultConnection,
                            callLogIds)).Result;
                        break;

                    case ConnectionTypeEnum.Veeam:
                        // The Veeam routine receives the factory as well as the open context.
                        result = VeeamBackupSchedulesService.EnableDisableVeeamBackupSchedule(
                            this.repositoryFactory,
                            context,
                            isEnabling,
                            input,
                            callLogIds);
                        break;
                    default:
                        throw new SelbeLixOpError(StringConstants.BackupSchedulesNotSupported);
                }

                return result;
            }
        }

        /// <summary>
        /// Prepares call-log entries naming the VMs covered by a stored schedule. callLogIds is
        /// always assigned, but it stays empty when no schedule has that id or its Resources text
        /// is empty; later UpdateCallLogData calls then receive an empty list.
        /// </summary>
        private void Diagnostics(IVConnectRepository context, string subscriptionId, string scheduleId, string userName, string operation, out List<string> callLogIds)
        {
            callLogIds = new List<string>();

            List<string> resources = new List<string>();

            var backupScheduleData = context.BackupSchedules.FirstOrDefault(p => p.ScheduleId.Equals(scheduleId));
            if (backupScheduleData != null && !string.IsNullOrEmpty(backupScheduleData.Resources))
            {
                // Resources holds a JSON array of VM config ids; for example "[12,15]" gives two
                // lookups. Ids with no matching VM config row are skipped, so the name list can be
                // shorter than the id list.
                var backupResourceIds = JsonConvert.DeserializeObject<List<int>>(backupScheduleData.Resources);
                foreach (var resource in backupResourceIds)
                {
                    var vmConfigData = context.VMConfigDatas.FirstOrDefault(p => p.Id == resource);
                    if (vmConfigData != null)
                    {
                        resources.Add(vmConfigData.VMName);
                    }
                }

                CreateBackupJobBase.AddCallLogData(context, subscriptionId, userName, operation, resources, out callLogIds);
            }
        }

        /// <summary>
        /// Removes one schedule and returns the outcome. There is no await, so the body runs
        /// synchronously. For Commvault it waits on the background task with Result inside the
        /// using block, so the context is not disposed before that task finishes.
        /// </summary>
        private async Task<OperationResultOut> DeleteSchedule(
            string subscriptionId,
            BackupScheduleIn input,
            string userName) 
        {
            using (var context = this.repositoryFactory.Create())
            {
                // The out variable is declared inline; it may be empty if the schedule has no
                // stored resources.
                Diagnostics(context, subscriptionId, input.JobId, userName, "BackupScheduleDelete", out var callLogIds);

                Task<OperationResultOut> task;
                var connection = context.GetPlatformConnection(input.BackupConnectionId);
                switch (connection.ConnectionType)
                {
                    case ConnectionTypeEnum.Commvault:
                        var commvaultConnection = new CommvaultConnection(connection);
                        // Commvault goes through the shared enable/disable routine with isEnabling
                        // set to false.
                        task = Task.Run(
                                 () => CommvaultBackupSchedulesService.EnableDisableCommvaultBackupSchedule(
                                              context,
                                              false,
                                              input,
                                              commvaultConnection,
                                              callLogIds));

                        break;
                    case ConnectionTypeEnum.Veeam:
                        // Builds the script command that removes the named Veeam job.
                        var deleteVeeamBackupSchedule = new RemoveBackupJob(input.JobName, input.JobId);
                        ScriptServerInfo scriptServerInfo = VeeamHelpers.GetVeeamServerInfo(this.repositoryFactory, input.BackupConnectionId);

                        // Execute script command
                        var veeamSchedule = new ScriptExecutionTask<ScriptResult>(deleteVeeamBackupSchedule, scriptServerInfo).QueueAndWaitForCompletion();
                        if (!veeamSchedule.IsSuccess)
                        {
                            CreateBackupJobBase.UpdateCallLogData(context, callLogIds, true, veeamSchedule.Message);
                            throw new SelbeLixOpError(StringConstants.BackupScheduleDeleteFail + veeamSchedule.Message);
                        }

                        // The call log is marked successful before the resource config update, so
                        // a failure while updating the config does not reach the call log.
                        CreateBackupJobBase.UpdateCallLogData(context, callLogIds, false, null);
                        // When a config id is given, its status moves to Deleting with state
                        // Unknown.
                        if (input.ResourceConfigId != 0)
                        {
                            var resourceConfigService = new ResourceConfigsService(false);
                            var resourceConfig = resourceConfigService.GetResourceConfig(input.ResourceConfigId, context);

                            resourceConfigService.UpdateResourceConfigOpStatus(
                                resourceConfig,
                                ResourceConfigOperationStatus.Deleting,
                                ResourceConfigState.Unknown,
                                context);
                        }

                        // The Veeam work is already complete, so this finished task carries the
                        // result, and the Result read at the end does not block.
                        task = Task.FromResult(
                                    new OperationResultOut
                                    {
                                        IsSuccess = true,
                                    });

                        break;
                    default:
                        // Any connection type other than Commvault or Veeam is rejected before any
                        // remote work starts.
                        throw new SelbeLixOpError(StringConstants.BackupScheduleConnectionInvalid);
                }

                return task.Result;
            }
        }
    }
}
