/*
 * Starts and stops the host's background services for one database context, keyed by the
 * repository factory's ContextKey. OnApplicationStart validates settings, initializes the database
 * schema, backfills empty subscription folder names and applies license updates. It then builds a
 * deployment service, a workflow host when request management is enabled and configured, and a
 * fixed set of scheduled tasks. Each of these is recorded in static dictionaries per context key,
 * and a later start for the same key stops or disposes what the earlier start left there before
 * replacing it. GetRmsContext creates a workflow host for a key that has none, and
 * OnApplicationEnd stops the deployment and workflow services, disposes the scheduled tasks and
 * empties the per-key lists.
 */
namespace SelbeLix.WAP.VConnect.Common
{
    using System;
    using System.Collections.Generic;
    using System.Data.Entity;
    using System.Linq;
    using System.Threading.Tasks;

    using SelbeLix.Operations.Common;
    using SelbeLix.Infra.Operations.DeploymentService;
    using SelbeLix.Operations.Persistence.Sql;
    using SelbeLix.WAP.Common;
    using SelbeLix.WAP.VConnect.Api;
    using SelbeLix.WAP.VConnect.Api.Data;
    using SelbeLix.WAP.VConnect.Api.Engine;
    using SelbeLix.WAP.VConnect.Api.License;
    using SelbeLix.WAP.VConnect.Azure.Provisioning.Admin;
    using SelbeLix.WAP.VConnect.Common.Operations;
    using SelbeLix.WAP.VConnect.DataContracts;
    using SelbeLix.WAP.VConnect.DataContracts.IRepository;
    using SelbeLix.WAP.VConnect.Persistence.Sql;
    using SelbeLix.WAP.VConnect.Services;
    using SelbeLix.WAP.VConnect.Workflows.Activities.Providers;
    using SelbeLix.WAP.VConnect.Api.Tasks;

    using Trisul.Workflows.RequestManagement.DataContext;
    using Trisul.Workflows.RequestManagementService;
    using Trisul.Workflows.WorkflowHost;
    using Trisul.Workflows.Contracts.Providers;

    /// <summary>
    /// Class WebAppLifecycleEventHandler.
    /// </summary>
    public static class WebAppLifecycleEventHandler
    {
        /// <summary>
        /// Per-key list of the services started for that context: the deployment service, the
        /// workflow host when one starts, and each scheduled task. InitializeDeploymentService
        /// replaces the list on each start, and OnApplicationEnd only empties it; stopping and
        /// disposing go through the other dictionaries.
        /// </summary>
        private static readonly Dictionary<string, List<IBackgroundService>> _webHaltableServices = new  Dictionary<string, List<IBackgroundService>>();

        /// <summary>
        /// The deployment services _ dictionary
        /// </summary>
        private static Dictionary<string, DeploymentService> deploymentServices = new Dictionary<string, DeploymentService>();

        /// <summary>
        /// Scheduled tasks per key; these are the objects disposed when a key is restarted or the
        /// application ends.
        /// </summary>
        private static readonly Dictionary<string, List<VConnectScheduledTaskBase>> _schedulerServices = new Dictionary<string, List<VConnectScheduledTaskBase>>();

        /// <summary>
        /// At most one workflow host per key. InitializeRmsContext stops and removes any existing
        /// entry before it adds a new one, so Add never meets a duplicate key.
        /// </summary>
        private static Dictionary<string, WorkflowHostService> workflowHostServices = new Dictionary<string, WorkflowHostService>();

        /// <summary>
        /// Holds, per key, the factory from the latest start that got past database initialization,
        /// replacing any earlier one.
        /// </summary>
        private static Dictionary<string, IVConnectRepositoryFactory> lastRepositoryFactory = new  Dictionary<string, IVConnectRepositoryFactory>();

        /// <summary>
        /// When host is up and running execute this method.
        /// </summary>
        public static void OnApplicationStart(IVConnectRepositoryFactory repositoryFactory)
        {
            // Runs before the database checks, so the banner manager is set up even when the
            // settings are invalid and the method returns early.
            TrialExpirationBannerManager.Init(repositoryFactory);
            try
            {
                // An invalid database setting ends startup quietly: no schema work, no services
                // and no exception.
                if (!repositoryFactory.ValidateDbSetting())
                {
                    return;
                }

                // A failure here is logged with a schema-specific message and rethrown. The outer
                // catch then logs it again as a host failure, so one schema error produces two log
                // entries.
                try
                {
                    // ConnectionString must exist in Web.Config file before repositoryFactory is used
                    var schemaVersion = repositoryFactory.InitializeDatabase(false);

                    EventLogLogger.LogInfo($"Database Schema is at version '{schemaVersion}'.");
                }
                catch (Exception ex) when (ex.IsFatal())
                {
                    throw;
                }
                catch (Exception initializationError)
                {
                    EventLogLogger.LogError("Database Schema initialization failed with error: '{0}'.", initializationError);
                    throw;
                }

                // Subscriptions with a null or empty FolderName take their SubscriptionName as the
                // folder name; for example, a subscription named 'Dev' with no folder gets the
                // folder 'Dev'. The change is saved before the license step runs on the same
                // repository.
                using (var repository = repositoryFactory.Create())
                {
                    ((IVConnectDataContext)repository).Subscriptions.Where(p => string.IsNullOrEmpty(p.FolderName)).ToList().ForEach(s => s.FolderName = s.SubscriptionName);
                    repository.SetConnectionContext(repository.ConnectionContext);
                    repository.SaveChanges();
                    // License errors are logged inside this call and never stop startup.
                    UpdateLicenseAndPermissionedTemplatesOnNewLicense(repository);
                }

                // Removing and then adding lets the latest factory replace an earlier one for the
                // same key without Add throwing on a duplicate.
                if (lastRepositoryFactory.ContainsKey(repositoryFactory.ContextKey))
                    lastRepositoryFactory.Remove(repositoryFactory.ContextKey);

                lastRepositoryFactory.Add(repositoryFactory.ContextKey, repositoryFactory);
                // Services start only after the schema is initialized and the data is fixed; they
                // read their settings from the repository.
                InitializeDeploymentService(repositoryFactory);
            }
            catch (Exception ex) when (ex.IsFatal())
            {
                // Fatal exceptions propagate without logging. Every other failure is logged below
                // and rethrown, so the host still sees startup fail.
                throw;
            }
            catch (Exception initializationError)
            {
                EventLogLogger.LogError("Host application initialization failed with error: '{0}'.", initializationError);
                throw;
            }
        }
        /// <summary>
        /// Gets the rms context.
        /// </summary>
        /// <param name="repositoryFactory">The repository factory.</param>
        /// <returns>RequestManagementServiceContext.</returns>
        internal static RequestManagementServiceContext GetRmsContext(IVConnectRepositoryFactory repositoryFactory)
        {
            // A key with no workflow host gets one built now. The result is null when workflows
            // are disabled, when a connection string is missing, or when creating the host fails.
            if (!workflowHostServices.ContainsKey(repositoryFactory.ContextKey))
            {
                _ = string.Join(",", workflowHostServices.Keys.Select(s => s).ToList());
                return ResetAndAddRmsContext(repositoryFactory);
            }

            // When a host exists, its context is returned without restarting it.
            return !workflowHostServices.ContainsKey(repositoryFactory.ContextKey) ? null : workflowHostServices[repositoryFactory.ContextKey].RmsContext;
        }

        /// <summary>
        /// Resets the and add rms context.
        /// </summary>
        /// <param name="repositoryFactory">The repository factory.</param>
        /// <returns>RequestManagementServiceContext.</returns>
        internal static RequestManagementServiceContext ResetAndAddRmsContext(IVConnectRepositoryFactory repositoryFactory)
        {
            // Close deprecated rms context.
            StopRmsContextContainerService(repositoryFactory.ContextKey);

            // The list is created when startup never made one, so the new workflow host still has
            // a list to join.
            if (!_webHaltableServices.ContainsKey(repositoryFactory.ContextKey))
            {
                _webHaltableServices.Add(repositoryFactory.ContextKey, new List<IBackgroundService>());
            }

            // Returns null under the same conditions as InitializeRmsContext.
            return InitializeRmsContext(repositoryFactory, _webHaltableServices[repositoryFactory.ContextKey]);
        }


        /// <summary>
        /// Updates the license and permissioned templates on new license.
        /// </summary>
        /// <param name="repository">The repository.</param>
        private static void UpdateLicenseAndPermissionedTemplatesOnNewLicense(IVConnectRepository repository)
        {
            try
            {
                // The trial license is refreshed and its invalidation status cleared only when new
                // licensed features were added; otherwise this does nothing.
                if (VConnectLicenseManager.IsNewLicensedFeaturesAdded)
                {
                    // Invalidate and update the trial license
                    VConnectLicenseManager.UpdateTrialLicense();

                    // Clear the License validation status
                    VConnectLicenseManager.ClearLicenseInvalidation(repository);
                }
            }
            catch (Exception ex)
            {
                // Swallowed after logging, so a license problem never aborts OnApplicationStart.
                EventLogLogger.LogError("Failed to update the license" + ex.ToString());
            }
        }

        /// <summary>
        /// Initializes the deployment service and the scheduled tasks.
        /// </summary>
        /// <param name="repositoryFactory">The repository factory.</param>
        private static void InitializeDeploymentService(IVConnectRepositoryFactory repositoryFactory)
        {
            var contextKey = repositoryFactory.ContextKey;

            var maximumDeploymentTasks = 5;
            // The value parsed from the DeploymentService_MaximumParallelTasks app setting, with
            // "5" as the fallback text, becomes the last DeploymentService constructor argument.
            _ = int.TryParse(Utils.TryGetAppSetting("DeploymentService_MaximumParallelTasks", "5"), out maximumDeploymentTasks);

            // Hard-coded defaults: 90 days of deployments, 30 days of call logs, a 30-second check
            // for new deployments, a 30-second async check wait, a 60-second retry wait and a
            // 6-hour execution timeout. GetSettings replaces them with stored values when any
            // exist, or stores these when none do.
            var serviceSettings = new DeploymentOperationsSettings
            {
                DeploymentsRetentionPeriodDays = 90,
                CallLogRetentionDays = 30,
                NewDeploymentsCheckIntervalSeconds = 30,
                OperationAsyncCheckWaitTimeSeconds = 30,
                OperationRetryWaitTimeSeconds = 60,
                OperationExectionTimeoutHours = 6
            };

            // One list collects every service started for this key. InitializeRmsContext adds to
            // it, and AgentHealthStatusUpdaterScheduledTask receives it.
            var schedulerServices = new List<IBackgroundService>();

            // Adding for just to eleminate if any chance service is running twice on deployment service.
            if (_webHaltableServices.ContainsKey(contextKey))
            {
                _webHaltableServices.Remove(contextKey);
            }
            // The previous list for this key is replaced rather than emptied.
            _webHaltableServices.Add(contextKey, schedulerServices);

            // Stored settings are read before the old deployment service stops, and the
            // replacement is created only after that stop.
            serviceSettings = GetSettings(repositoryFactory, serviceSettings);
            // Stopping first keeps at most one deployment service per key. A stop failure is
            // logged and startup continues.
            StopDeploymentServiceContainerService(contextKey);
            var repository = new SqlOperationsRepository(repositoryFactory);
            // A fresh provider factory is made on each start, so provider instances are not shared
            // with an earlier start.
            var operationProviderFactory = new VConnectOperationsProviderFactory(repositoryFactory);
            var service = new DeploymentService(System.Environment.MachineName, repository, operationProviderFactory, serviceSettings, maximumDeploymentTasks);
            service.Initialize();
            service.Start();
            // Any earlier service for this key was stopped above, so the new one replaces it.
            deploymentServices[contextKey] = service;
            schedulerServices.Add(service);
            // The returned context is not kept here. When workflows are enabled and configured,
            // the host is stored in workflowHostServices and added to schedulerServices, where
            // GetRmsContext finds it.
            _ = InitializeRmsContext(repositoryFactory, schedulerServices);

            var scheduledTasks = new List<VConnectScheduledTaskBase>();
            // This task gets the live schedulerServices list. At construction the list holds the
            // deployment service and any workflow host, and it gains each scheduled task as the
            // loop below adds it.
            scheduledTasks.Add(new AgentHealthStatusUpdaterScheduledTask(repositoryFactory, schedulerServices));
            scheduledTasks.Add(new VMProvisionerScheduledTask(repositoryFactory));
            scheduledTasks.Add(new VMStatusUpdaterScheduledTask(repositoryFactory));
            scheduledTasks.Add(new VMSyncScheduledTask(repositoryFactory));
            scheduledTasks.Add(new SyncScheduledTask(repositoryFactory));
            scheduledTasks.Add(new DatastoreStatusUpdaterScheduledTask(repositoryFactory));
            scheduledTasks.Add(new UsageAggregatorScheduledTask(repositoryFactory));
            scheduledTasks.Add(new BackupSchedulesStatusUpdaterScheduledTask(repositoryFactory));
            scheduledTasks.Add(new LicenseValidationScheduledTask(repositoryFactory));
            scheduledTasks.Add(new MigrateVMsToFoldersScheduledTask(repositoryFactory));
            scheduledTasks.Add(new PolicyScheduledTask(repositoryFactory));
            scheduledTasks.Add(new VMCustomPropertiesScheduledTask(repositoryFactory));
            scheduledTasks.Add(new ResourceConfigScheduledTask(repositoryFactory));
            scheduledTasks.Add(new VirtualNetworkSyncScheduledTask(repositoryFactory));
            scheduledTasks.Add(new VMExpiryAndDecommissionScheduledTask(repositoryFactory));
            scheduledTasks.Add(new EmailDispatcherScheduleTask(repositoryFactory));
            scheduledTasks.Add(new LicenseSyncScheduledTask(repositoryFactory));
            // The subscriptions notifier is added only when a database name or a persistence
            // connection string is stored.
            if (!string.IsNullOrEmpty(GetDBName(repositoryFactory)))
            {
                scheduledTasks.Add(new SubscriptionsNotifier(repositoryFactory));
            }
            scheduledTasks.Add(new VMImagesScheduledTask(repositoryFactory));
            // Gathers VM metrics always; suspends idle VMs only when the IsAutoSuspendIdleVM setting is on.
            scheduledTasks.Add(new AutoSuspendIdleVMScheduledTask(repositoryFactory));

            if (_schedulerServices.ContainsKey(contextKey))
            {
                // The tasks of an earlier start for this key are stopped before they are replaced.
                _schedulerServices[contextKey].ForEach(t => t.Dispose());
                _schedulerServices.Remove(contextKey);
            }
            _schedulerServices.Add(contextKey, scheduledTasks);

            // Each task joins the halting list just before it starts, in the order added above.
            foreach (var scheduledTask in scheduledTasks)
            {
                schedulerServices.Add(scheduledTask);
                scheduledTask.Start();
            }
        }

        /// <summary>
        /// Initializes the rms context.
        /// </summary>
        /// <param name="repositoryFactory">The repository factory.</param>
        /// <param name="schedulerServices">The scheduler services.</param>
        /// <returns>RequestManagementServiceContext.</returns>
        private static RequestManagementServiceContext InitializeRmsContext(IVConnectRepositoryFactory repositoryFactory, List<IBackgroundService> schedulerServices)
        {
            // Workflows start disabled: only a stored setting that turns them on lets the method
            // continue, and a first run stores this disabled default.
            var setting = new RequestManagementSettings { IsRequestManagementWorkflowsEnabled = false };
            setting = GetRequestSettings(repositoryFactory, setting);
            // When workflows are disabled, null is returned without logging; the log below covers
            // only enabled settings that lack a connection string.
            if (!setting.IsRequestManagementWorkflowsEnabled)
            {
                return null;
            }
            // Create WorkflowHostService object with RmsContext created.
            if (!string.IsNullOrEmpty(setting.WorkflowStoreConnectionString) && !string.IsNullOrEmpty(setting.WorkflowTrackingConnectionString) && !string.IsNullOrEmpty(setting.RequestManagementConnectionString))
            {
                // Any host already registered for this key is stopped and removed first, so the
                // Add further down cannot meet a duplicate key.
                StopRmsContextContainerService(repositoryFactory.ContextKey);
                try
                {
                    // A database configuration error is logged but does not stop the host from
                    // being created.
                    _ = RmsDbConfigurer.ConfigureDb(setting.RequestManagementConnectionString, true);
                }
                catch (Exception ex)
                {
                    EventLogLogger.LogError($"Error trying configuring request management db: '{ex}'.");
                }

                try
                {
                    var eventLogProvider = new WorkFlowEventLogProvider();
                    var rmsContext = RequestManagementServiceContext.CreateDefaultContext(setting.WorkflowStoreConnectionString, setting.WorkflowTrackingConnectionString, setting.RequestManagementConnectionString, null, null, eventLogProvider);
                    // Enum.TryParse is case-sensitive here. A null or unrecognized
                    // ApprovalTierMapProvider value falls back to
                    // TierSelectOnBusinessUnitDelegate.
                    if (!Enum.TryParse(setting.ApprovalTierMapProvider, out ApprovalTierMapProviderEnum providerName))
                    {
                        providerName = ApprovalTierMapProviderEnum.TierSelectOnBusinessUnitDelegate;
                    }

                    _ = rmsContext.RegisterExtension(new ApprovalTierMapProvider(providerName));
                    var service = new WorkflowHostService(System.Environment.MachineName, rmsContext);
                    service.Initialize();
                    service.Start();
                    // Registered in two places: the halting list for the key, and
                    // workflowHostServices, which the stop methods use.
                    schedulerServices.Add(service);
                    workflowHostServices.Add(repositoryFactory.ContextKey, service);
                    return rmsContext;
                }
                catch (Exception ex)
                {
                    // On failure the error is logged, and the method falls through to return null.
                    EventLogLogger.LogError($"Error trying to create or start the workflow service: '{ex}'.");
                }
            }
            else
            {
                var requestSettings = setting;
                // Reports which of the three connection strings are set as true or false values,
                // so no connection string text reaches the log.
                EventLogLogger.LogError($"IsRequestManagementWorkflowsEnabled: '{requestSettings.IsRequestManagementWorkflowsEnabled}'.\r\nInvalid or null one of WorkflowStoreConnectionString set:'{!string.IsNullOrEmpty(requestSettings.WorkflowStoreConnectionString)}' or WorkflowTrackingConnectionString set:'{!string.IsNullOrEmpty(requestSettings.WorkflowTrackingConnectionString)}' or RequestManagementConnectionString set:'{!string.IsNullOrEmpty(requestSettings.RequestManagementConnectionString)}' or ApprovalTierMapProvider:'{requestSettings.ApprovalTierMapProvider}'. WorkflowService Is Not Started. This may impact the functionalities reliant on this service. To start the service, update these appSettings and recycle the application pool.");
            }

            return null;
        }

        /// <summary>
        /// Loads RequestManagementSettings into the given object. When nothing is stored, the
        /// passed defaults are saved and the result of the save is returned.
        /// </summary>
        private static RequestManagementSettings GetRequestSettings(IVConnectRepositoryFactory repositoryFactory, RequestManagementSettings setting)
        {
            using (var repository = repositoryFactory.Create())
            {
                if (!repository.GetAppSettings<RequestManagementSettings>(setting))
                {
                    // Save with not initialized value
                    return repository.SaveAppSettings(setting);
                }
                else
                {
                    // Finally we have value from DB
                    return setting;
                }
            }
        }

        /// <summary>
        /// Gets the settings.
        /// </summary>
        /// <param name="repositoryFactory">The repository factory.</param>
        /// <param name="setting">The setting.</param>
        /// <returns>DeploymentOperationsSettings.</returns>
        private static DeploymentOperationsSettings GetSettings(IVConnectRepositoryFactory repositoryFactory, DeploymentOperationsSettings setting)
        {
            // Same load-or-save pattern as GetRequestSettings, for DeploymentOperationsSettings:
            // the first start for a database stores the hard-coded defaults.
            using (var repository = repositoryFactory.Create())
            {
                if (!repository.GetAppSettings<DeploymentOperationsSettings>(setting))
                {
                    // Save with not initialized value
                    return repository.SaveAppSettings(setting);
                }
                else
                {
                    // Finally we have value from DB
                    return setting;
                }
            }
        }

        /// <summary>
        /// Gets the name of the database.
        /// </summary>
        /// <param name="repositoryFactory">The repository factory.</param>
        /// <returns>System.String.</returns>
        private static string GetDBName(IVConnectRepositoryFactory repositoryFactory)
        {
            using (var repository = repositoryFactory.Create())
            {
                // Prefers the stored database name and falls back to the persistence connection
                // string; null when neither is stored (then the notifier is not added).
                return repository.GetAppSetting(WAPNCServerSecureStorage.TagIdDBName, WAPNCServerSecureStorage.TagIdDBName)?.Value ?? repository.GetAppSetting(WAPNCServerSecureStorage.TagIdApplicationPersistenceConnectionString, WAPNCServerSecureStorage.TagIdApplicationPersistenceConnectionString)?.Value;
            }
        }

        /// <summary>
        /// When host is down execute this method.
        /// </summary>
        public static void OnApplicationEnd(IVConnectRepositoryFactory repoFactory)
        {
            // Both stops run on thread-pool tasks in parallel, and the method waits for them; the
            // banner clear is started but not awaited.
            var key = repoFactory.ContextKey;
            var taskStopDeploymentService = Task.Run(() => StopDeploymentServiceContainerService(key));
            var taskStopWorkflowHostService = Task.Run(() => StopRmsContextContainerService(key));

            _ = Task.Run(() => TrialExpirationBannerManager.Clear());

            // Both stop methods catch and log their own exceptions, so this wait does not surface
            // stop failures.
            Task.WaitAll(taskStopDeploymentService, taskStopWorkflowHostService);

            // Only the references are cleared; the key stays in the dictionary with an empty list.
            if (_webHaltableServices.ContainsKey(key))
            {
                _webHaltableServices[key].Clear();
            }

            // Scheduled tasks are disposed one by one after both services have stopped, then the
            // list is emptied. lastRepositoryFactory is left unchanged.
            if (_schedulerServices.ContainsKey(key))
            {
                foreach (var cl in _schedulerServices[key])
                {
                    cl.Dispose();
                }
                _schedulerServices[key].Clear();
            }

        }

        /// <summary>
        /// Stops the deployment service container service.
        /// </summary>
        /// <param name="key">The key.</param>
        private static void StopDeploymentServiceContainerService(string key)
        {
            try
            {
                // Stop runs before Remove, so if Stop throws, the error is logged and the entry
                // stays in the dictionary.
                if (deploymentServices.ContainsKey(key))
                {
                    deploymentServices[key].Stop();
                    deploymentServices.Remove(key);
                }
            }
            catch (Exception ex)
            {
                EventLogLogger.LogError("Failed to stop deployment service" + ex.ToString());
            }
        }

        /// <summary>
        /// Stops the RMS context container service.
        /// </summary>
        /// <param name="key">The key.</param>
        private static void StopRmsContextContainerService(string key)
        {
            try
            {
                // The entry is removed before Stop, so even a Stop that throws leaves no host
                // registered for the key.
                if (workflowHostServices.ContainsKey(key))
                {
                    var workflowHost = workflowHostServices[key];
                    workflowHostServices.Remove(key);
                    workflowHost.Stop();
                }
            }
            catch (Exception ex)
            {
                EventLogLogger.LogError("Failed to stop WorkFlow service" + ex.ToString());
            }
        }
    }
}
