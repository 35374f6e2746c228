/*
 * Builds, holds and closes the background jobs for one start of the aggregator. The public
 * InitializeJobs reads every app setting from the repository once, wraps them in a SettingsReader,
 * and passes that reader to each settings object. Setup then creates the state manager and, on WAP
 * deployments, the usage record source. It initializes the static AggregatorAgentContext and
 * creates each processor through UsageAggregatorInitHelpers, adding every non-null one to
 * Processors. WAP deployments get a group of WAP-only processors, while other deployments get a
 * single subscription event processor instead; the rest are created in both cases. Dispose closes
 * all processors at the same time under a time limit.
 */
using SelbeLix.Billing.WAP.Services;
using SelbeLix.Billing.WAP.Settings;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Agent;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.Settings;
using SelbeLix.WAP.Billing.UsageAggregator.Alerts;
using SelbeLix.WAP.Billing.UsageAggregator.Processors;
using SelbeLix.WAP.Billing.UsageAggregator.Processors.Azure;
using SelbeLix.WAP.Billing.UsageAggregator.Processors.AzureStack;
using SelbeLix.WAP.Billing.UsageAggregator.Processors.Commvault;
using SelbeLix.WAP.Billing.UsageAggregator.Processors.CSP;
using SelbeLix.WAP.Billing.UsageAggregator.Processors.VAC;
using SelbeLix.WAP.Billing.UsageAggregator.RawUsage;
using SelbeLix.WAP.Billing.UsageAggregator.Settings;
using SelbeLix.WAP.Billing.UsageAggregator.Simulation;
using SelbeLix.WAP.Billing.UsageAggregator.WHMCS;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelbeLix.Billing.Contracts;
using UsageRecordProcessor = SelbeLix.WAP.Billing.UsageAggregator.Processors.UsageRecordProcessor;

namespace SelbeLix.WAP.Billing.UsageAggregator
{
    public class UsageProcessors : IDisposable
    {
        private readonly UsageAggregatorMain usageAggregatorMain;
        private readonly IAgentManager agentManager;
        private readonly string instanceIdentifier;
        private readonly ISelbeLixBillingRepositoryFactory _repoFactory;
        private IStateManager stateManager;

        /// <summary>
        /// Filled in creation order; it stays null if setup fails before the list is created, which
        /// Dispose checks for.
        /// </summary>
        public List<IClosable> Processors { get; private set; }


        public UsageProcessors(
            UsageAggregatorMain usageAggregatorMain,
            IAgentManager agentManager,
            string instanceIdentifier,
            ISelbeLixBillingRepositoryFactory repoFactory)
        {
            this.usageAggregatorMain = usageAggregatorMain;
            this.agentManager = agentManager;
            this.instanceIdentifier = instanceIdentifier;
            _repoFactory = repoFactory;
        }

        public void InitializeJobs(bool isUseSimulationSource, bool isUseSimulationStateManager)
        {
            usageAggregatorMain.LogElapsedTime("Starting InitializeJobs");

            try
            {
                List<IAppSettingData> settings;

                using (var repo = _repoFactory.Create())
                {
                    // ToList reads every setting into memory before the repository is disposed at
                    // the end of the using block.
                    settings = repo.GetAppSettings().ToList();
                }

                var sr = new SettingsReader(settings);
                InitializeJobs(sr, isUseSimulationSource, isUseSimulationStateManager);
            }
            catch (Exception ex)
            {
                usageAggregatorMain.LogError("InitializeJobs Error: {0}", ex.ToString());
                // Rethrown after logging so that UsageAggregatorMain's start attempt fails and the
                // agent is marked Error.
                throw;
            }

            usageAggregatorMain.LogElapsedTime("End of InitializeJobs");
        }

        private void InitializeJobs(SettingsReader sr, bool isUseSimulationSource, bool isUseSimulationStateManager)
        {
            var commonSettings = new CoreSettings(sr);
            // Log.LogLevel is static, so this level applies across the whole process;
            // LogLevel.Error is passed as the fallback for the parse.
            Log.LogLevel = commonSettings.LogLevel.TryParseEnum(LogLevel.Error);

            var isWapDeployment = RPSettingsService.IsWapDeployment();

            if (isWapDeployment)
            {
                WAPAdminHelper.InitWAPHelper(commonSettings);
            }

            var usageProcSettings = new UsageProcessorSettings(sr);
            var whmcsSettings = new WHMCSSettings(sr);
            var notifSettings = new NotificationsSettings(sr);

            this.Processors = new List<IClosable>();
            // The default state manager; on WAP deployments InitStateManagerAndUsageSource may
            // replace it.
            stateManager = new StateManager(_repoFactory);

            IUsageRecordSource usageRecordSource = null;

            if (isWapDeployment)
            {
                // Outside WAP, usageRecordSource stays null and is passed to CreateUsageProcessor
                // as null.
                usageRecordSource = InitStateManagerAndUsageSource(isUseSimulationSource, isUseSimulationStateManager, usageProcSettings);
            }

            // The helpers receive stateManager at this point, so any replacement of it has to
            // happen above this line.
            UsageAggregatorInitHelpers processorHelpers =
                new UsageAggregatorInitHelpers(instanceIdentifier, stateManager, agentManager, _repoFactory);

            // Static initialization for this class. To cache metered resources so that there are not added as observations and then
            // queried later on, which might not provide appropriate aggregated data. Once this is done, then WAPUsage Processors
            // can also be removed.
            AggregatorAgentContext.Initialize(_repoFactory, agentManager, isWapDeployment);


            // The WAP-only processors are added here. Other deployments get only the Lanvitor
            // subscription event processor. Everything after this block runs in both cases.
            if (isWapDeployment)
            {
                AddProcessor(processorHelpers.CreateUsageExtensionsProcessor(
                    new UsageExtensionsProcessorSettings(sr), commonSettings));

                AddProcessor(processorHelpers.CreateFtpPushInvoiceProcessor(new FtpPushInvoiceSettings(sr), commonSettings));
                AddProcessor(processorHelpers.CreateWhmcsSyncFromProcessor(whmcsSettings, notifSettings, commonSettings));
                AddProcessor(processorHelpers.CreateUsageEventsProcessor(
                    new UsageEventsProcessorSettings(sr),
                    usageProcSettings, notifSettings, commonSettings, dontStart: false));

                AddProcessor(processorHelpers.CreateAddOnRequestSyncProcessor(
                    new AddOnRequestSyncProcessorSettings(sr), notifSettings, commonSettings,
                    dontStart: false));

                AddProcessor(processorHelpers.CreateResourceUtilizationProcessor(
                    new ResourceUtilizationProcessorSettings(sr), commonSettings, dontStart: false));

                AddProcessor(processorHelpers.CreateSubscriptionStateProcessor(new SubscriptionStateProcessorSettings(sr), notifSettings, commonSettings, dontStart: false));
                AddProcessor(processorHelpers.CreateVacProcessor(new VacProcessorSettings(sr), commonSettings, dontStart: false));

            }
            else
            {
                AddProcessor(processorHelpers.CreateTrisulSubscriptionEventProcessor(
                    new TrisulSubscriptionEventProcessorSettings(sr), commonSettings, dontStart: false));
            }

            // The usage processor and everything after it is created for both deployment kinds,
            // with isWapDeployment passed along.
            UsageRecordProcessor usageProcessor = processorHelpers.CreateUsageProcessor(usageProcSettings, commonSettings, usageRecordSource, dontStart: false, isWapDeployment: isWapDeployment);
            AddProcessor(usageProcessor);

            CommvaultUsageRecordProcessor commvaultUsageRecordProcessor = processorHelpers.CreateCommvaultUsageRecordProcessor(new CommvaultUsageRecordProcessorSettings(sr), commonSettings, dontStart: false);

            AddProcessor(commvaultUsageRecordProcessor);

            // for Csp
            CspUsageRecordProcessor cspUsageRecordProcessor = processorHelpers.CreateCspUsageProcessor(new CspUsageRecordProcessorSettings(sr), commonSettings, dontStart: false);
            AddProcessor(cspUsageRecordProcessor);


            AzureStackUsageRecordProcessor azureStackUsageProcessor = processorHelpers.CreateAzureStackUsageProcessor(new AzureStackUsageRecordProcessorSettings(sr), commonSettings, dontStart: false);
            AddProcessor(azureStackUsageProcessor);

            AzureUsageRecordProcessor azureUsageRecordProcessor = processorHelpers.CreateAzureUsageProcessor(new AzureUsageRecordProcessorSettings(sr), commonSettings, dontStart: false);
            AddProcessor(azureUsageRecordProcessor);


            var awsRecordProcessor = processorHelpers.CreateAwsUsageProcessor(new AwsUsageRecordProcessorSettings(sr), commonSettings, dontStart: false);
            AddProcessor(awsRecordProcessor);

            var dailyAggregator = processorHelpers.CreateDailyAggregator(
                new BillingDailyAggregatorSettings(sr), dontStart: false);
            AddProcessor(dailyAggregator);

            var monthlyAggregator = processorHelpers
                .CreateMonthlyAggregator(new BillingMonthlyAggregatorSettings(sr));
            AddProcessor(monthlyAggregator);

            var monthlySummaryAggregator = processorHelpers
                .CreateMonthlySummaryAggregator(new BillingMonthlySummaryAggregatorSettings(sr));
            AddProcessor(monthlySummaryAggregator);


            var invoiceMonthlyDataGenerator =
                processorHelpers.CreateInvoiceMonthlyDataGenerator(new InvoiceMonthlyDataGeneratorSettings(sr),
                    notifSettings, commonSettings);
            AddProcessor(invoiceMonthlyDataGenerator);


            var invoiceProcessor = processorHelpers.CreateInvoiceProcessor(new InvoiceProcessorSettings(sr), whmcsSettings, commonSettings);
            AddProcessor(invoiceProcessor);

            var alertRulesProcessor = processorHelpers.CreateAlertRulesProcessor(
                new AlertRulesProcessorSettings(sr), notifSettings,
                dontStart: false);
            AddProcessor(alertRulesProcessor);

            var emailDispatchQueueProcessor =
                processorHelpers.CreateEmailDispatchQueueProcessor(new EmailDispatchQueueProcessorSettings(sr),
                    notifSettings);
            AddProcessor(emailDispatchQueueProcessor);

            var lowCreditsChecker = processorHelpers.CreateLowCreditsChecker(new LowCreditsCheckerSettings(sr),
                notifSettings, commonSettings);
            AddProcessor(lowCreditsChecker);

            var invoiceNotifier = processorHelpers.CreateInvoiceNotifier(new InvoiceNotifierSettings(sr),
                notifSettings, commonSettings, dontStart: false);
            AddProcessor(invoiceNotifier);

            var userProfileChecker = processorHelpers.CreateUserProfileChecker(new UserProfileCheckerSettings(sr), notifSettings, dontStart: false);
            AddProcessor(userProfileChecker);

            var minimumMonthlyFeeAggregator = processorHelpers.CreateMinimumMonthlyFeeAggregator(new MinimumMonthlyFeeAggregatorSettings(sr), notifSettings, dontStart: false);
            AddProcessor(minimumMonthlyFeeAggregator);

            var userInvoiceAggregator = processorHelpers.CreateUserInvoiceAggregator(new UserInvoiceAggregatorSettings(sr),
                notifSettings, commonSettings, dontStart: false);
            AddProcessor(userInvoiceAggregator);

            CspLicenseLogProcessor cspLicenseLogRecordProcessor = processorHelpers.CreateCspLicenseLogProcessor(new CspLicenseLogProcessorSettings(sr),
           commonSettings, dontStart: false);

            AddProcessor(cspLicenseLogRecordProcessor);

            VConnectUsageCollector vConnectUsageCollector = processorHelpers.CreateVConnectUsageCollector(new VConnectUsageCollectorSettings(sr), dontStart: false);

            AddProcessor(vConnectUsageCollector);

            // The quota collector is built from a fresh AzureStackUsageRecordProcessorSettings
            // over the same reader, so it reads the same values as the Azure Stack usage
            // processor.
            AzureStackQuotaCollector azureStackQuotaCollector =
            processorHelpers.CreateAzureStackQuotaCollector(new AzureStackUsageRecordProcessorSettings(sr), commonSettings, dontStart: false);

            AddProcessor(azureStackQuotaCollector);

            AzureStackQuotaDailyAggregator azureStackQuotaDailyAggregator = processorHelpers.CreateAzureStackQuotaDailyAggregator(new AzureStackQuotaDailyAggregatorSettings(sr), commonSettings, dontStart: false);

            AddProcessor(azureStackQuotaDailyAggregator);

            AzureStackQuotaMonthlyAggregator azureStackQuotaMonthlyAggregator = processorHelpers.CreateAzureStackQuotaMonthlyAggregator(new AzureStackQuotaMonthlyAggregatorSettings(sr), commonSettings, dontStart: false);

            AddProcessor(azureStackQuotaMonthlyAggregator);

            var billingEventsProcessor = processorHelpers.CreateBillingEventsProcessor(new BillingEventsProcessorSettings(sr), dontStart: false);
            AddProcessor(billingEventsProcessor);

            // The general tasks processor likewise gets its own
            // AzureStackUsageRecordProcessorSettings instance alongside its own settings.
            var generalTasksProcessor = processorHelpers.CreateGeneralTasksProcessor(new GeneralTasksProcessorSettings(sr), commonSettings, new AzureStackUsageRecordProcessorSettings(sr), dontStart: false);
            AddProcessor(generalTasksProcessor);
        }

        private void AddProcessor(IClosable processor)
        {
            // A factory that returns null simply leaves that processor out of the list and out of
            // Dispose.
            if (processor == null)
                return;

            Processors.Add(processor);
        }

        private IUsageRecordSource InitStateManagerAndUsageSource(bool isUseSimulationSource, bool isUseSimulationStateManager, UsageProcessorSettings usageProcSettings)
        {
            IUsageRecordSource usageRecordSource;


            if (!isUseSimulationSource)
            {
                // This replaces the StateManager made in InitializeJobs with another instance of
                // the same kind.
                stateManager = new StateManager(_repoFactory);

                // uses WAP API to get usage data
                Uri uri;

                // The address must parse as an absolute URI; a relative or blank value fails here.
                if (usageProcSettings == null || string.IsNullOrWhiteSpace(usageProcSettings.EndpointBaseAddress) ||
                        !Uri.TryCreate(usageProcSettings.EndpointBaseAddress, UriKind.Absolute, out uri))
                {
                    string error = "WAP Usage Endpoint Address is empty or invalid: '" +
                                   usageProcSettings.EndpointBaseAddress + "'. Please set it up on U&B Settings page " +
                                   "in WAP Admin Portal and start the service again.";
                    usageAggregatorMain.LogError(error);
                    // Throwing stops setup; InitializeJobs logs the error and rethrows it, so the
                    // service does not start until the setting is corrected.
                    throw new System.Configuration.ConfigurationErrorsException(error);
                }

                usageRecordSource =
                    new UsageRecordSourceService(uri, usageProcSettings.EndpointUsername,
                        usageProcSettings.EndpointPassword);

                // The test call only logs: an unreachable endpoint does not stop the service from
                // starting.
                TestUsageRecordSource(usageRecordSource);
            }
            else
            {
                // The simulation object serves as the usage source and, when requested, as the
                // state manager as well.
                var jobManager = new SimulationSource();
                usageRecordSource = jobManager;

                // uses Simulate data for testing
                if (isUseSimulationStateManager)
                {
                    stateManager = jobManager;
                }
                else
                {
                    stateManager = new StateManager(_repoFactory);
                }
            }

            return usageRecordSource;
        }



        private void TestUsageRecordSource(IUsageRecordSource usageRecordSource)
        {
            const string errorMsg =
                "Error connecting to or fetching record from WAP Usage Endpoint. Please verify the settings and " +
                "start the service again.";
            try
            {
                // The test asks for a single record, with arguments 0, 1 and true, and waits up to
                // 90 seconds.
                var testRecordsTask = usageRecordSource.GetRecordsAsync(0, 1, true);
                testRecordsTask.Wait(TimeSpan.FromSeconds(90));
                if (testRecordsTask.Result != null)
                {
                    // The count of fetched records is logged only when the result is not null.
                    usageAggregatorMain.LogInfo("Usage Endpoint Test fetched {0} records",
                        testRecordsTask.Result.Count);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged with the full exception and not rethrown, so setup goes on.
                usageAggregatorMain.LogError(errorMsg + "\n Exception: " + ex);
            }
        }



        public void Dispose()
        {
            if (this.Processors == null)
                return;

            // Every processor is asked to close within 30 seconds and all closes run at the same
            // time, so list order does not set close order; the total wait is capped at five
            // minutes.
            Task.WhenAll(
                this.Processors.Where(p => p != null).Select(p => p.CloseAsync(TimeSpan.FromSeconds(30))).ToList())
                .Wait(TimeSpan.FromMinutes(5));
        }
    }
}
