/*
 * Starts and stops the billing API's per-database background work across the web application's
 * lifetime. On start it initializes the license manager, then walks the configured connection
 * strings, keeping those named DefaultConnection or ending in "-BillingDbContext". For each one
 * whose settings validate, it initializes the database, and if the schema is at the expected
 * version it starts a deployment service, a license usage uploader and a billing agent health
 * monitor. These are registered in static dictionaries keyed by the database settings key. A
 * failure for one database is logged and that database skipped, and on end every registered
 * service and task is stopped and disposed, with errors swallowed.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Web;

using SelbeLix.Billing.WAP.Services;
using SelbeLix.Billing.WAP.Settings;
using SelbeLix.Infra.Operations.Common;
using SelbeLix.Infra.Operations.DeploymentService;
using SelbeLix.Infra.Operations.Persistence.Sql;
using SelbeLix.WAP.Billing.Api.Tasks;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.License;
using SelbeLix.WAP.Billing.Common.Settings;
using SelbeLix.WAP.Billing.Persistence.Sql;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Common.Operations;

namespace SelbeLix.WAP.Billing.Api.Global
{
    public class WebAppLifecycleEventHandler
    {
        public static readonly string LogSourceName = "SelbeLix.WAP.Billing.Core";
        /// <summary>
        /// Keyed by RPSettingsService.GetDbSettingsKey; Add throws on a repeated key, which the
        /// per-connection catch in OnApplicationStart logs.
        /// </summary>
        private static readonly Dictionary<string, LicenseUsageUploaderScheduledTask> LicenseUsageUploaderTasks =
    new Dictionary<string, LicenseUsageUploaderScheduledTask>();
        private static readonly Dictionary<string, DeploymentService> DeploymentServices = new Dictionary<string, DeploymentService>();
        private static readonly Dictionary<string, BillingAgenServiceHealthMonitorScheduledTask> BillingAgenServiceHealthMonitorScheduledTasks 
            = new Dictionary<string, BillingAgenServiceHealthMonitorScheduledTask>();

        public static void OnApplicationStart(HttpContext context)
        {
            BillingLicenseManager.Initialize();

            for (int i = 0; i < ConfigurationManager.ConnectionStrings.Count; i++)
            {
                var connectionStringSetting = ConfigurationManager.ConnectionStrings[i];
                // Connection strings with no value are skipped before their names are even
                // checked.
                if (string.IsNullOrEmpty(connectionStringSetting.ConnectionString))
                    continue;

                // consider containing '-BillingDbContext' string in connection string name
                // to consider as valid db connection string even though name is not 'DefaultConnection'
                if (!connectionStringSetting.Name.Equals("DefaultConnection", StringComparison.OrdinalIgnoreCase) &&
                    !connectionStringSetting.Name.EndsWith("-BillingDbContext", StringComparison.OrdinalIgnoreCase))
                    continue;
                try
                {
                    var dbSetting = RPSettingsService.GetDatabaseSettingFromConnectionString(connectionStringSetting.ConnectionString);

                    // The default connection is flagged both for validation and so that only it
                    // can initialize the WAP admin helper later.
                    var isDefaultDbConnection = connectionStringSetting.Name.Equals("DefaultConnection", StringComparison.OrdinalIgnoreCase);
                    string validationErrorMessage;
                    if (RPSettingsService.IsValidDbSetting(dbSetting, out validationErrorMessage, isDefaultDbConnection))
                    {
                        InitCoreSettings(dbSetting, isDefaultDbConnection);
                    }
                    else
                    {
                        Log.WriteError(LogSourceName, "Validation error while initializing database: '" + validationErrorMessage + "'. This database will be skipped.");
                    }
                }
                catch (Exception e)
                {
                    Log.WriteError(LogSourceName, $"Error: Unable to initialize app for db with connection string name: '{connectionStringSetting.Name}' --> '{e}'. This database will be skipped.");
                }
            }
        }

        public static void OnApplicationEnd(HttpContext context)
        {
            foreach (var d in DeploymentServices)
            {
                try
                {
                    // Values can be null because InitDeploymentService returns null when starting
                    // fails.
                    d.Value?.Stop();
                }
                catch (Exception)
                {
                }
            }

            foreach (var usageTask in LicenseUsageUploaderTasks)
            {
                try
                {
                    // The returned task is not awaited, so Dispose follows at once; each call has
                    // its own try so a failure in one still lets the other run.
                    usageTask.Value?.StopAsync(TimeSpan.FromSeconds(1));
                }
                catch (Exception)
                {
                }

                try
                {
                    usageTask.Value?.Dispose();
                }
                catch (Exception)
                {
                }
            }

            foreach (var CABillingAgenServiceHealthMonitorScheduledTask in BillingAgenServiceHealthMonitorScheduledTasks)
            {
                try
                {
                    CABillingAgenServiceHealthMonitorScheduledTask.Value?.StopAsync(TimeSpan.FromSeconds(1));
                }
                catch (Exception)
                {
                }

                try
                {
                    CABillingAgenServiceHealthMonitorScheduledTask.Value?.Dispose();
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Initializes the database and, when it is up to date, starts the deployment service
        /// and the scheduled tasks for it.
        /// </summary>
        private static void InitCoreSettings(DatabaseSetting dbSetting, bool isDefaultDbConnection = true)
        {
            var factory = new CABillingRepoFactory(dbSetting);
            var isWapDeployment = RPSettingsService.IsWapDeployment();
            using (var unitOfWork = factory.Create())
            {
                // Dont check if initialized. First things first.
                var dbInitialized = unitOfWork.Initialize(false, true);
                // Returning here skips both the background tasks and the WAP helper setup for this
                // database.
                if (!dbInitialized)
                {
                    Log.WriteError(LogSourceName, "DB Context couldn't be initialized. Error: '" + unitOfWork.InitializationErrorMessage + "'");
                    return;
                }

                var appSettings = new SettingsReader(unitOfWork.GetAppSettings());

                // A database that is not fully initialized gets no background tasks, yet may still
                // reach the WAP helper step below.
                if (unitOfWork.IsFullyInitialized)
                {
                    var dbVersionStatus = RPSettingsService.GetDbVersionStatus(unitOfWork);
                    if (!dbVersionStatus.IsLatestDbVersion)
                    {
                        Log.WriteError(LogSourceName, $"Expected DB Version: {dbVersionStatus.ActualVersion}, Found: {dbVersionStatus.ExpectedVersion}. " +
                                                              "Please upgrade the Usage and Billing IIS API Service to latest.");
                    }
                    else
                    {
                        bool isNotStartDeploymentService;
                        // A missing or unparsable setting leaves the flag false, so the deployment
                        // service starts by default.
                        bool.TryParse(unitOfWork.GetAppSetting("Core", "IsNotStartDeploymentService")?.Value, out isNotStartDeploymentService);

                        // start deployment services
                        if (!isNotStartDeploymentService)
                        {
                            var deploymentService = InitDeploymentService(factory);
                            // A deployment service that failed to start is stored as null, which
                            // OnApplicationEnd tolerates.
                            DeploymentServices.Add(RPSettingsService.GetDbSettingsKey(dbSetting), deploymentService);
                        }

                        // start Usage Uploader task
                        var uploaderTask = new LicenseUsageUploaderScheduledTask(dbSetting);
                        // The task is registered before Start so it is still stopped and disposed
                        // at shutdown even if Start throws.
                        LicenseUsageUploaderTasks.Add(RPSettingsService.GetDbSettingsKey(dbSetting), uploaderTask);
                        uploaderTask.Start();

                        // start billing agent service health monitor task
                        var cabillingAgenHealth = new BillingAgenServiceHealthMonitorScheduledTask(dbSetting);
                        BillingAgenServiceHealthMonitorScheduledTasks.Add(RPSettingsService.GetDbSettingsKey(dbSetting), cabillingAgenHealth);
                        cabillingAgenHealth.Start();
                    }
                }

                // Runs whatever the version check found, but only for the default connection in a
                // WAP deployment.
                if (isDefaultDbConnection && isWapDeployment)
                {
                    WAPAdminHelper.InitWAPHelper(new CoreSettings(appSettings));
                }
            }
        }

        private static DeploymentService InitDeploymentService(CABillingRepoFactory factory)
        {
            try
            {
                Log.WriteInfo("SelbeLix.WAP.Billing.Core", "Initializing DeploymentService");

                // Without this setting the retention period defaults to 60 days; a present value
                // is parsed with 0 as its fallback.
                var setting = factory.Create().GetAppSetting("MiscSettings", "RetentionPeriodForDeployments");
                long retentionPeriod = setting == null ? 60 : setting.Value.TryParseLong(0);

                // New templates are checked every 30 seconds, async operations are polled every 30
                // seconds, operations time out after one hour and retries wait 180 seconds.
                var deploymentService = new DeploymentService(
                    Environment.MachineName,
                    new SqlOperationsRepository(factory),
                    new DefaultOperationsProviderFactory(),
                    new TemplateProcessorSettings
                    {
                        NewTemplatesCheckIntervalSeconds = 30,
                        OperationAsyncCheckWaitTimeSeconds = 30,
                        OperationExectionTimeoutHours = 1,
                        OperationRetryWaitTimeSeconds = 180,
                        RetentionPeriodDays = retentionPeriod
                    },
                    1
                );
                deploymentService.Start();
                Log.WriteInfo("SelbeLix.WAP.Billing.Core", "Started DeploymentService");
                return deploymentService;
            }
            catch (Exception e)
            {
                // Logging is wrapped in its own try so a logging failure cannot escape application
                // start; the method then returns null.
                try
                {
                    Log.WriteError(LogSourceName, $"Application_Start: Exception while starting the DeploymentService. \nException:\n{e}");
                }
                catch (Exception)
                {
                }
            }

            return null;
        }
    }
}
