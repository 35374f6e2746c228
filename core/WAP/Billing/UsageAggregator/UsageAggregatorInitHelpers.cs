/*
 * Builds the billing service's background processors from their settings objects, with one factory
 * method per processor kind, each returning either a configured instance or null. The constructor
 * captures four shared dependencies: an instance identifier, a state manager, an agent manager and
 * a repository factory. Every factory passes these on, so all processors made by one helper share
 * the same identity, state store and repositories. Most factories follow one sequence: check the
 * settings' Enabled string through IsEnabled, construct the processor, call Start unless the
 * caller passes dontStart, log an "...Enabled" message and return the instance. The WHMCS sync
 * factory gates on its own SyncFromEnabled string, the low-credits factory adds a second flag, and
 * the general tasks factory forces itself on.
 */
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Agent;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.Settings;
using SelbeLix.WAP.Billing.UsageAggregator.Alerts;
using SelbeLix.WAP.Billing.UsageAggregator.Processors;
using SelbeLix.WAP.Billing.UsageAggregator.Processors.Azure;
using SelbeLix.WAP.Billing.UsageAggregator.Processors.AWS;
using SelbeLix.WAP.Billing.UsageAggregator.Processors.AzureStack;
using SelbeLix.WAP.Billing.UsageAggregator.Processors.Commvault;
using SelbeLix.WAP.Billing.UsageAggregator.Processors.CSP;
using SelbeLix.WAP.Billing.UsageAggregator.Processors.VAC;
using SelbeLix.WAP.Billing.UsageAggregator.RawUsage;
using SelbeLix.WAP.Billing.UsageAggregator.Settings;
using SelbeLix.WAP.Billing.UsageAggregator.WHMCS;

namespace SelbeLix.WAP.Billing.UsageAggregator
{
    /// <summary>
    /// Holds only the four constructor values and keeps no reference to any processor it creates,
    /// so one instance can build any number of processors, and stopping or disposing them is left
    /// to whoever receives the return values.
    /// </summary>
    class UsageAggregatorInitHelpers
    {
        /// <summary>
        /// Passed unchanged into every processor constructor below; this class never reads it
        /// itself.
        /// </summary>
        private readonly string instanceIdentifier;
        /// <summary>
        /// Handed to every processor, including the WHMCS sync processor, which is the one
        /// constructor here that does not also receive the agent manager.
        /// </summary>
        private readonly IStateManager stateManager;
        /// <summary>
        /// Used both as a constructor argument for the processors and as the target of this class's
        /// own LogInfo, LogError and LogWarning calls, so start-up messages and processor messages
        /// go through the same manager.
        /// </summary>
        private readonly IAgentManager agentManager;
        /// <summary>
        /// Shared by every processor and by the RawUsageProcessor built inside
        /// CreateUsageProcessor, so all of them obtain repositories from this single factory.
        /// </summary>
        private readonly ISelbeLixBillingRepositoryFactory _repoFactory;

        /// <summary>
        /// No argument is checked here, so a null dependency is not caught at construction and only
        /// shows up later, inside a factory method or a created processor.
        /// </summary>
        public UsageAggregatorInitHelpers(string instanceIdentifier, IStateManager stateManager, IAgentManager agentManager, ISelbeLixBillingRepositoryFactory repoFactory)
        {
            this.instanceIdentifier = instanceIdentifier;
            this.stateManager = stateManager;
            this.agentManager = agentManager;
            _repoFactory = repoFactory;
        }

        /// <summary>
        /// Unlike the other factories, this one builds two objects: a RawUsageProcessor, which is
        /// wrapped by the returned UsageRecordProcessor, together with the caller-supplied usage
        /// record source. The isWapDeployment flag defaults to true and is given to both objects,
        /// so they always agree on the deployment mode.
        /// </summary>
        public UsageRecordProcessor CreateUsageProcessor(UsageProcessorSettings settings, CoreSettings coreSettings, IUsageRecordSource usageRecordSource, bool dontStart = false, bool isWapDeployment = true)
        {
            // A missing, empty or unparsable Enabled value counts as disabled, so the method
            // returns null and builds nothing, not even the raw processor.
            if (!IsEnabled(settings))
            {
                return null;
            }

            // The raw processor gets the same repository factory as the wrapper, so both read and
            // write through one set of repositories.
            var rawUsageProcessor = new RawUsageProcessor(this._repoFactory, isWapDeployment);
            // Initialization of the raw processor is triggered here, before it is passed into the
            // UsageRecordProcessor constructor below.
            rawUsageProcessor.InitializeAsync();
            var usageProcessor = new UsageRecordProcessor(
                rawUsageProcessor,
                settings,
                coreSettings,
                instanceIdentifier,
                stateManager,
                agentManager,
                usageRecordSource,
                this._repoFactory,
                isWapDeployment);
            // With dontStart set to true, the processor is returned unstarted, and the caller must
            // call Start itself once any further setup is done.
            if (!dontStart)
            {
                usageProcessor.Start();
            }
            // Written whether or not Start ran above, so this message means the processor was
            // created and enabled, not that it is running.
            LogInfo(agentManager, "UsageProcessorEnabled");
            return usageProcessor;
        }

        /// <summary>
        /// Same enable, construct, optional start and log sequence as the other factories; the
        /// processor receives the core settings and the four shared dependencies but no
        /// notification settings.
        /// </summary>
        public CommvaultUsageRecordProcessor CreateCommvaultUsageRecordProcessor(
            CommvaultUsageRecordProcessorSettings settings,
            CoreSettings coreSettings,
            bool dontStart = false)
        {
            if (!IsEnabled(settings))
            {
                return null;
            }

            var processor = new CommvaultUsageRecordProcessor(
                settings,
                coreSettings,
                instanceIdentifier,
                stateManager,
                agentManager,
                _repoFactory);

            if (!dontStart)
            {
                processor.Start();
            }
            LogInfo(agentManager, "CommvaultUsageRecordProcessorEnabled");
            return processor;
        }
        /// <summary>
        /// Gated only on the CSP settings' own Enabled value; the CSP license log processor further
        /// down has its own settings type and is enabled separately.
        /// </summary>
        public CspUsageRecordProcessor CreateCspUsageProcessor(
            CspUsageRecordProcessorSettings settings,
            CoreSettings coreSettings,
            bool dontStart = false)
        {
            if (!IsEnabled(settings))
            {
                return null;
            }

            var cspUsageProcessor = new CspUsageRecordProcessor(settings,
                coreSettings,
                instanceIdentifier,
                stateManager,
                agentManager,
                _repoFactory);

            if (!dontStart)
            {
                cspUsageProcessor.Start();
            }
            LogInfo(agentManager, "CspUsageRecordProcessorEnabled");
            return cspUsageProcessor;
        }

        /// <summary>
        /// Takes AzureStackUsageRecordProcessorSettings, the same type
        /// CreateAzureStackQuotaCollector takes, so if one settings object is passed to both, their
        /// Enabled value switches the two processors on and off together.
        /// </summary>
        public AzureStackUsageRecordProcessor CreateAzureStackUsageProcessor(
            AzureStackUsageRecordProcessorSettings settings,
            CoreSettings coreSettings,
            bool dontStart = false)
        {
            if (!IsEnabled(settings))
            {
                return null;
            }

            var azureUsageProcessor = new AzureStackUsageRecordProcessor(settings,
                coreSettings,
                instanceIdentifier,
                stateManager,
                agentManager,
                _repoFactory);

            if (!dontStart)
            {
                azureUsageProcessor.Start();
            }
            LogInfo(agentManager, "AzureStackUsageRecordProcessorEnabled");
            return azureUsageProcessor;
        }

        /// <summary>
        /// Follows the same pattern as the Azure Stack factory above but with its own settings
        /// type, so the two Azure processors are enabled independently.
        /// </summary>
        public AzureUsageRecordProcessor CreateAzureUsageProcessor(
            AzureUsageRecordProcessorSettings settings,
            CoreSettings coreSettings,
            bool dontStart = false)
        {
            if (!IsEnabled(settings))
            {
                return null;
            }

            var azureUsageProcessor = new AzureUsageRecordProcessor(settings,
                coreSettings,
                instanceIdentifier,
                stateManager,
                agentManager,
                _repoFactory);

            if (!dontStart)
            {
                azureUsageProcessor.Start();
            }
            LogInfo(agentManager, "AzureUsageRecordProcessorEnabled");
            return azureUsageProcessor;
        }

        /// <summary>
        /// Creates the AWS processor with the core settings and shared dependencies; as with the
        /// others, the caller gets null when Enabled does not parse to true.
        /// </summary>
        public AwsUsageRecordProcessor CreateAwsUsageProcessor(
          AwsUsageRecordProcessorSettings settings,
          CoreSettings coreSettings,
          bool dontStart = false)
        {
            if (!IsEnabled(settings))
            {
                return null;
            }

            var awsUsageProcessor = new AwsUsageRecordProcessor(settings,
                coreSettings,
                instanceIdentifier,
                stateManager,
                agentManager,
                _repoFactory);

            if (!dontStart)
            {
                awsUsageProcessor.Start();
            }
            LogInfo(agentManager, "AwsUsageRecordProcessorEnabled");
            return awsUsageProcessor;
        }

        /// <summary>
        /// Has no dontStart parameter: whenever it is enabled, the processor is started before it
        /// is returned, so callers cannot configure it beforehand.
        /// </summary>
        public UsageExtensionsProcessor CreateUsageExtensionsProcessor(UsageExtensionsProcessorSettings settings, CoreSettings coreSettings)
        {
            if (!IsEnabled(settings))
            {
                return null;
            }

            var usageExtensionsProcessor = new UsageExtensionsProcessor(settings,
                coreSettings,
                instanceIdentifier,
                stateManager,
                agentManager,
                _repoFactory);
            usageExtensionsProcessor.Start();
            LogInfo(agentManager, "UsageExtensionsProcessorEnabled");

            return usageExtensionsProcessor;
        }

        /// <summary>
        /// Receives no CoreSettings; the aggregator is built only from its own settings and the
        /// four shared dependencies.
        /// </summary>
        public BillingDailyAggregator CreateDailyAggregator(BillingDailyAggregatorSettings settings, bool dontStart = false)
        {
            if (!IsEnabled(settings))
            {
                return null;
            }

            var aggregator = new BillingDailyAggregator(settings,
                instanceIdentifier,
                stateManager,
                agentManager,
                _repoFactory);
            if (!dontStart)
            {
                aggregator.Start();
            }
            LogInfo(agentManager, "BillingDailyAggregatorEnabled");
            return aggregator;
        }

        /// <summary>
        /// Always starts the aggregator when enabled, unlike the daily aggregator, which can be
        /// returned unstarted.
        /// </summary>
        public BillingMonthlyAggregator CreateMonthlyAggregator(BillingMonthlyAggregatorSettings settings)
        {
            if (!IsEnabled(settings))
            {
                return null;
            }

            var aggregator = new BillingMonthlyAggregator(settings,
                instanceIdentifier,
                stateManager,
                agentManager,
                _repoFactory);
            aggregator.Start();
            LogInfo(agentManager, "BillingMonthlyAggregatorEnabled");
            return aggregator;
        }

        /// <summary>
        /// Also has no dontStart option, so an enabled summary aggregator is always running by the
        /// time this returns.
        /// </summary>
        public BillingMonthlySummaryAggregator CreateMonthlySummaryAggregator(BillingMonthlySummaryAggregatorSettings settings)
        {
            if (!IsEnabled(settings))
            {
                return null;
            }

            var aggregator = new BillingMonthlySummaryAggregator(settings,
               instanceIdentifier,
               stateManager,
               agentManager,
               _repoFactory);
            aggregator.Start();
            LogInfo(agentManager, "BillingMonthlySummaryAggregatorEnabled");
            return aggregator;
        }

        /// <summary>
        /// Needs notification and core settings in addition to its own settings, and always starts
        /// the generator when it is enabled.
        /// </summary>
        public InvoiceMonthlyDataGenerator CreateInvoiceMonthlyDataGenerator(
            InvoiceMonthlyDataGeneratorSettings settings,
            NotificationsSettings notificationsSettings,
            CoreSettings coreSettings)
        {
            if (!IsEnabled(settings))
            {
                return null;
            }

            var processor = new InvoiceMonthlyDataGenerator(settings,
                notificationsSettings,
                coreSettings,
                instanceIdentifier,
                stateManager,
                agentManager,
                _repoFactory);
            processor.Start();
            LogInfo(agentManager, "InvoiceMonthlyDataGeneratorEnabled");
            return processor;
        }

        /// <summary>
        /// Only InvoiceProcessorSettings.Enabled is checked; the WHMCS settings are passed straight
        /// to the processor, and none of their flags affect whether it is created here.
        /// </summary>
        public InvoiceProcessor CreateInvoiceProcessor(InvoiceProcessorSettings settings, WHMCSSettings whmcsSettings, CoreSettings coreSettings)
        {
            if (!IsEnabled(settings))
            {
                return null;
            }

            var processor = new InvoiceProcessor(settings,
                whmcsSettings,
                coreSettings,
                instanceIdentifier,
                stateManager,
                agentManager,
                _repoFactory);
            processor.Start();
            LogInfo(agentManager, "InvoiceProcessorEnabled");
            return processor;
        }

        /// <summary>
        /// Always started when enabled; takes the core settings but no notification settings.
        /// </summary>
        public FtpPushInvoiceProcessor CreateFtpPushInvoiceProcessor(FtpPushInvoiceSettings settings,
            CoreSettings coreSettings)
        {
            if (!IsEnabled(settings))
            {
                return null;
            }

            var processor = new FtpPushInvoiceProcessor(settings,
                coreSettings,
                instanceIdentifier,
                stateManager,
                agentManager,
                _repoFactory);
            processor.Start();
            LogInfo(agentManager, "FtpPushInvoiceProcessorEnabled");
            return processor;
        }

        /// <summary>
        /// Receives notification settings but no CoreSettings, and supports dontStart like most of
        /// the factories.
        /// </summary>
        public AlertRulesProcessor CreateAlertRulesProcessor(AlertRulesProcessorSettings settings, NotificationsSettings notificationsSettings, bool dontStart = false)
        {
            if (!IsEnabled(settings))
            {
                return null;
            }

            var alertRulesProcessor = new AlertRulesProcessor(settings,
                notificationsSettings,
                instanceIdentifier,
                stateManager,
                agentManager,
                _repoFactory);

            if (!dontStart)
            {
                alertRulesProcessor.Start();
            }
            LogInfo(agentManager, "AlertRulesProcessorEnabled");

            return alertRulesProcessor;
        }

        /// <summary>
        /// Always started on creation when enabled; the notification settings parameter is
        /// forwarded unchanged.
        /// </summary>
        public EmailDispatchQueueProcessor CreateEmailDispatchQueueProcessor(EmailDispatchQueueProcessorSettings settings,
            NotificationsSettings notificationSettings)
        {
            if (!IsEnabled(settings))
            {
                return null;
            }

            var emailProcessor = new EmailDispatchQueueProcessor(settings,
                notificationSettings,
                instanceIdentifier,
                stateManager,
                agentManager,
                _repoFactory);
            emailProcessor.Start();
            LogInfo(agentManager, "EmailDispatchQueueProcessorEnabled");

            return emailProcessor;
        }

        /// <summary>
        /// Uses WHMCSSettings.SyncFromEnabled instead of IsEnabled, because WHMCSSettings is passed
        /// directly rather than as a JobProcessorBaseSettings with an Enabled property.
        /// </summary>
        public WhmcsSyncFromProcessor CreateWhmcsSyncFromProcessor(WHMCSSettings settings,
            NotificationsSettings notificationsSettings,
            CoreSettings coreSettings)
        {
            bool isEnabled = false;
            // bool.TryParse accepts "true" or "false" in any letter case, with surrounding
            // whitespace ignored, and sets isEnabled to false on failure. For example, "True"
            // enables the sync, while "yes", "1", an empty string or null logs a config error and
            // leaves it disabled.
            if (!bool.TryParse(settings.SyncFromEnabled, out isEnabled))
            {
                // Logs the setting's key name as the format argument, so the message points at the
                // misconfigured setting rather than at a processor.
                LogInfo(agentManager, "BooleanConfigError: {0}", "WHMCS.SyncFromEnabled");
            }

            // Reached with isEnabled false either because the value was "false" or because parsing
            // failed; both cases return null.
            if (!isEnabled)
            {
                return null;
            }

            // The agent manager is not among these constructor arguments, although it is still
            // used below to log the enabled message.
            var whmcsAccountSyncer = new WhmcsSyncFromProcessor(settings,
                notificationsSettings,
                coreSettings,
                instanceIdentifier,
                stateManager,
                _repoFactory);
            whmcsAccountSyncer.Start();
            // The message here is the setting key itself, not an "...Enabled" name like the other
            // factories log.
            LogInfo(agentManager, "WHMCS.SyncFromEnabled");
            return whmcsAccountSyncer;
        }

        /// <summary>
        /// Requires two switches: the usual Enabled flag and IsAutoSuspendSubscriptionOnLowCredit.
        /// Both must hold before the checker is built.
        /// </summary>
        public LowCreditsChecker CreateLowCreditsChecker(LowCreditsCheckerSettings settings,
            NotificationsSettings notificationSettings,
            CoreSettings coreSettings)
        {
            if (!IsEnabled(settings))
            {
                return null;
            }

            // The second flag is read through TryParseBool with a default of false. For example,
            // Enabled "true" with IsAutoSuspendSubscriptionOnLowCredit "false" returns null here,
            // without the config-error log that IsEnabled writes.
            if (!settings.IsAutoSuspendSubscriptionOnLowCredit.TryParseBool(defaultValue: false))
                return null;

            var processor = new LowCreditsChecker(settings,
                notificationSettings,
                coreSettings,
                instanceIdentifier,
                stateManager,
                agentManager,
                _repoFactory);
            // Started on creation with no dontStart option, so once both flags pass, the checker
            // is running when returned.
            processor.Start();
            LogInfo(agentManager, "LowCreditsCheckerEnabled");

            return processor;
        }

        /// <summary>
        /// Takes UsageProcessorSettings as well, but gates only on the events processor's own
        /// Enabled value, so it can be created while the usage record processor itself is disabled.
        /// </summary>
        public UsageEventsProcessor CreateUsageEventsProcessor(UsageEventsProcessorSettings settings,
            UsageProcessorSettings usageProcessorSettings,
            NotificationsSettings notificationSettings,
            CoreSettings coreSettings,
            bool dontStart = false)
        {
            if (!IsEnabled(settings))
            {
                return null;
            }

            // The argument order differs from most constructors here: the identifier, state
            // manager and agent manager come before the extra settings, and the repository factory
            // comes last.
            var processor = new UsageEventsProcessor(settings,
                instanceIdentifier,
                stateManager,
                agentManager,
                usageProcessorSettings,
                notificationSettings,
                coreSettings,
                _repoFactory);
            if (!dontStart)
            {
                processor.Start();
            }
            LogInfo(agentManager, "UsageEventsProcessorEnabled");
            return processor;
        }

        /// <summary>
        /// Needs notification and core settings, and can be returned unstarted through dontStart.
        /// </summary>
        public InvoiceNotifier CreateInvoiceNotifier(InvoiceNotifierSettings settings,
            NotificationsSettings notificationSettings,
            CoreSettings coreSettings,
            bool dontStart = false)
        {
            if (!IsEnabled(settings))
            {
                return null;
            }

            var processor = new InvoiceNotifier(settings,
                notificationSettings,
                coreSettings,
                instanceIdentifier,
                stateManager,
                agentManager,
                _repoFactory);

            if (!dontStart)
            {
                processor.Start();
            }
            LogInfo(agentManager, "InvoiceNotifierEnabled");

            return processor;
        }

        /// <summary>
        /// Receives notification settings but no core settings; when dontStart is false, the
        /// checker is started before the enabled message is logged.
        /// </summary>
        public UserProfileChecker CreateUserProfileChecker(UserProfileCheckerSettings settings,
            NotificationsSettings notificationSettings,
            bool dontStart = false)
        {
            if (!IsEnabled(settings))
            {
                return null;
            }

            var userProfileChecker = new UserProfileChecker(settings,
                notificationSettings,
                instanceIdentifier,
                stateManager,
                agentManager,
                _repoFactory);

            if (!dontStart)
            {
                userProfileChecker.Start();
            }

            LogInfo(agentManager, "UserProfileCheckerEnabled");

            return userProfileChecker;
        }

        /// <summary>
        /// Same sequence as the invoice notifier: notification and core settings are forwarded, and
        /// starting is optional.
        /// </summary>
        public SubscriptionStateProcessor CreateSubscriptionStateProcessor(SubscriptionStateProcessorSettings settings,
            NotificationsSettings notificationSettings,
            CoreSettings coreSettings,
            bool dontStart = false)
        {
            if (!IsEnabled(settings))
            {
                return null;
            }

            var processor = new SubscriptionStateProcessor(settings,
                notificationSettings,
                coreSettings,
                instanceIdentifier,
                stateManager,
                agentManager,
                _repoFactory);
            if (!dontStart)
            {
                processor.Start();
            }
            LogInfo(agentManager, "SubscriptionStateProcessorEnabled");

            return processor;
        }

        /// <summary>
        /// Built with the core settings and shared dependencies in one call; returns null when its
        /// Enabled value does not parse to true.
        /// </summary>
        public VacProcessor CreateVacProcessor(VacProcessorSettings settings,
            CoreSettings coreSettings,
            bool dontStart = false)
        {
            if (!IsEnabled(settings))
            {
                return null;
            }

            var processor = new VacProcessor(settings, coreSettings, instanceIdentifier, stateManager, agentManager, _repoFactory);
            if (!dontStart)
            {
                processor.Start();
            }
            LogInfo(agentManager, "VacProcessorEnabled");

            return processor;
        }

        /// <summary>
        /// Receives notification settings but no CoreSettings; starting is skipped when dontStart
        /// is true.
        /// </summary>
        public MinimumMonthlyFeeAggregator CreateMinimumMonthlyFeeAggregator(MinimumMonthlyFeeAggregatorSettings settings, NotificationsSettings notificationSettings,
   bool dontStart = false)
        {
            if (!IsEnabled(settings))
            {
                return null;
            }

            var minimumFeeAggregator = new MinimumMonthlyFeeAggregator(settings, notificationSettings, instanceIdentifier, stateManager, agentManager, _repoFactory);
            if (!dontStart)
            {
                minimumFeeAggregator.Start();
            }
            LogInfo(agentManager, "MinimumMonthlyFeeAggregatorEnabled");

            return minimumFeeAggregator;
        }
        /// <summary>
        /// Forwards notification settings and core settings together, in the same order as the
        /// invoice notifier, and starting is optional.
        /// </summary>
        public UserInvoiceAggregator CreateUserInvoiceAggregator(UserInvoiceAggregatorSettings settings, NotificationsSettings notificationSettings, CoreSettings coreSettings,
   bool dontStart = false)
        {
            if (!IsEnabled(settings))
            {
                return null;
            }

            var userInvoiceAggregator = new UserInvoiceAggregator(settings, notificationSettings, coreSettings, instanceIdentifier, stateManager, agentManager, _repoFactory);
            if (!dontStart)
            {
                userInvoiceAggregator.Start();
            }
            LogInfo(agentManager, "UserInvoiceAggregatorEnabled");

            return userInvoiceAggregator;
        }

        /// <summary>
        /// Gated on its own settings type, separate from the CSP usage processor's, so license logs
        /// and usage can be switched on independently.
        /// </summary>
        public CspLicenseLogProcessor CreateCspLicenseLogProcessor(
            CspLicenseLogProcessorSettings settings,
            CoreSettings coreSettings,
            bool dontStart = false)
        {
            if (!IsEnabled(settings))
            {
                return null;
            }

            var processor = new CspLicenseLogProcessor(settings,
                coreSettings,
                instanceIdentifier,
                stateManager,
                agentManager,
                _repoFactory);
            if (!dontStart)
            {
                processor.Start();
            }
            LogInfo(agentManager, "CspLicenseLogProcessorEnabled");
            return processor;
        }

        /// <summary>
        /// Takes notification and core settings; a disabled setting returns null before any
        /// constructor runs.
        /// </summary>
        public AddOnRequestSyncProcessor CreateAddOnRequestSyncProcessor(AddOnRequestSyncProcessorSettings settings, NotificationsSettings notificationSettings,
            CoreSettings coreSettings,
            bool dontStart = false)
        {
            if (!IsEnabled(settings))
            {
                return null;
            }
            var processor = new AddOnRequestSyncProcessor(settings,
                notificationSettings,
                coreSettings,
                instanceIdentifier,
                stateManager,
                agentManager,
                _repoFactory);
            if (!dontStart)
            {
                processor.Start();
            }
            LogInfo(agentManager, "AddOnRequestSyncProcessorEnabled");
            return processor;
        }

        /// <summary>
        /// Built with core settings only, besides its own settings and the shared dependencies;
        /// starting is optional.
        /// </summary>
        public ResourceUtilizationProcessor CreateResourceUtilizationProcessor(ResourceUtilizationProcessorSettings settings, CoreSettings coreSettings, bool dontStart = false)
        {
            if (!IsEnabled(settings))
            {
                return null;
            }

            var processor = new ResourceUtilizationProcessor(settings, coreSettings, instanceIdentifier, stateManager, agentManager, _repoFactory);
            if (!dontStart)
            {
                processor.Start();
            }
            LogInfo(agentManager, "ResourceUtilizationProcessorEnabled");

            return processor;
        }

        /// <summary>
        /// Declared internal, unlike the other factory methods, so only code in the same assembly
        /// can call it.
        /// </summary>
        internal TrisulSubscriptionEventProcessor CreateTrisulSubscriptionEventProcessor(TrisulSubscriptionEventProcessorSettings settings, CoreSettings coreSettings, bool dontStart = false)
        {
            if (!IsEnabled(settings))
            {
                return null;
            }

            var processor = new TrisulSubscriptionEventProcessor(settings, coreSettings, instanceIdentifier, stateManager, agentManager, _repoFactory);
            if (!dontStart)
            {
                processor.Start();
            }
            // The interpolated string has no placeholders, so it logs as a fixed literal in the
            // same way as the plain strings used elsewhere.
            LogInfo(agentManager, $"Lanvitor Subscription Event Processor Enabled");

            return processor;
        }

        /// <summary>
        /// Needs no core or notification settings; the collector is built from its own settings and
        /// the four shared dependencies.
        /// </summary>
        public VConnectUsageCollector CreateVConnectUsageCollector(VConnectUsageCollectorSettings settings, bool dontStart = false)
        {
            if (!IsEnabled(settings))
            {
                return null;
            }

            var vConnectUsageCollector = new VConnectUsageCollector(
                settings,
                instanceIdentifier,
                stateManager,
                agentManager,
                _repoFactory);

            if (!dontStart)
            {
                vConnectUsageCollector.Start();
            }
            LogInfo(agentManager, "VConnectUsageCollectorEnabled");

            return vConnectUsageCollector;
        }

        /// <summary>
        /// Same shape as the VConnect factory: no core settings, and dontStart decides whether
        /// Start is called before returning.
        /// </summary>
        public BillingEventsProcessor CreateBillingEventsProcessor(BillingEventsProcessorSettings settings, bool dontStart = false)
        {
            if (!IsEnabled(settings))
            {
                return null;
            }

            var billingEventsProcessor = new BillingEventsProcessor(settings,
                instanceIdentifier,
                stateManager,
                agentManager,
                _repoFactory);

            if (!dontStart)
            {
                billingEventsProcessor.Start();
            }
            LogInfo(agentManager, "BillingEventsProcessorEnabled");

            return billingEventsProcessor;
        }

        /// <summary>
        /// Reuses AzureStackUsageRecordProcessorSettings instead of a quota-specific type, so this
        /// collector's Enabled check reads the same property as the Azure Stack usage processor's.
        /// </summary>
        public AzureStackQuotaCollector CreateAzureStackQuotaCollector(
            AzureStackUsageRecordProcessorSettings settings,
            CoreSettings coreSettings,
            bool dontStart = false)
        {
            if (!IsEnabled(settings))
            {
                return null;
            }
            var azureStackQuotaCollector = new AzureStackQuotaCollector(settings,
                coreSettings,
                instanceIdentifier,
                stateManager,
                agentManager,
                _repoFactory);
            if (!dontStart)
            {
                azureStackQuotaCollector.Start();
            }
            LogInfo(agentManager, "Azure Stack Quota Collector Enabled");
            return azureStackQuotaCollector;
        }

        /// <summary>
        /// Has its own settings type, so the daily quota aggregation is switched on separately from
        /// the quota collector that shares the usage processor's settings.
        /// </summary>
        public AzureStackQuotaDailyAggregator CreateAzureStackQuotaDailyAggregator(
            AzureStackQuotaDailyAggregatorSettings settings,
            CoreSettings coreSettings,
            bool dontStart = false)
        {
            if (!IsEnabled(settings))
            {
                return null;
            }
            AzureStackQuotaDailyAggregator azureStackQuotaCollector = new AzureStackQuotaDailyAggregator(settings,
                coreSettings,
                instanceIdentifier,
                stateManager,
                agentManager,
                _repoFactory);
            if (!dontStart)
            {
                azureStackQuotaCollector.Start();
            }
            LogInfo(agentManager, "Azure Stack Quota Daily Aggregator Enabled");
            return azureStackQuotaCollector;
        }

        /// <summary>
        /// Mirrors the daily quota factory with the monthly settings type; the local name is reused
        /// from the collector factory but holds the monthly aggregator.
        /// </summary>
        public AzureStackQuotaMonthlyAggregator CreateAzureStackQuotaMonthlyAggregator(
            AzureStackQuotaMonthlyAggregatorSettings settings,
            CoreSettings coreSettings,
            bool dontStart = false)
        {
            if (!IsEnabled(settings))
            {
                return null;
            }
            var azureStackQuotaCollector = new AzureStackQuotaMonthlyAggregator(settings,
                coreSettings,
                instanceIdentifier,
                stateManager,
                agentManager,
                _repoFactory);
            if (!dontStart)
            {
                azureStackQuotaCollector.Start();
            }
            LogInfo(agentManager, "Azure Stack Quota Monthly Aggregator Enabled");
            return azureStackQuotaCollector;
        }

        /// <summary>
        /// The Azure Stack settings are optional and default to null, and whatever is passed,
        /// including null, is forwarded unchanged to the processor.
        /// </summary>
        public GeneralTasksProcessor CreateGeneralTasksProcessor(
             GeneralTasksProcessorSettings settings,
            CoreSettings coreSettings,
             AzureStackUsageRecordProcessorSettings azureStackSettings = null,
             bool dontStart = false)
        {
            // Overwrites Enabled on the caller's settings object before the check, so IsEnabled
            // always returns true below, and any configured value, including "false", is replaced
            // for everyone holding that object. A null settings argument throws a
            // NullReferenceException here.
            settings.Enabled = "true";

            if (!IsEnabled(settings))
            {
                return null;
            }
            var azureStackQuotaCollector = new GeneralTasksProcessor(settings,
                coreSettings,
                azureStackSettings,
                instanceIdentifier,
                stateManager,
                agentManager,
                _repoFactory);
            if (!dontStart)
            {
                azureStackQuotaCollector.Start();
            }
            LogInfo(agentManager, "General Tasks Processor Enabled");
            return azureStackQuotaCollector;
        }


        /// <summary>
        /// Shared gate for every factory except the WHMCS sync one. It returns true only when the
        /// Enabled string parses as a boolean true, so a missing setting never enables a processor.
        /// </summary>
        private bool IsEnabled(JobProcessorBaseSettings settings)
        {
            bool isEnabled;
            // On a failed parse, bool.TryParse still assigns false to the out variable, so the
            // method returns false after logging rather than throwing.
            if (!bool.TryParse(settings.Enabled, out isEnabled))
            {
                // The message names only the generic "Enabled" key, not which processor's settings
                // failed, so several bad settings produce identical log lines.
                LogInfo(agentManager, "BooleanConfigError: {0}", "Enabled");
            }
            return isEnabled;
        }

        /// <summary>
        /// Routes error messages to the agent manager's SafeLogError under the
        /// "UsageAggregatorInit" source, passing the format arguments through unchanged.
        /// </summary>
        private static void LogError(IAgentManager agentManager, string message, params object[] args)
        {
            agentManager.SafeLogError("UsageAggregatorInit", message, args);
        }

        /// <summary>
        /// Every enabled message and config-error message in this class goes through here, under
        /// the same "UsageAggregatorInit" source as the error and warning helpers.
        /// </summary>
        private static void LogInfo(IAgentManager agentManager, string message, params object[] args)
        {
            agentManager.SafeLogInfo("UsageAggregatorInit", message, args);
        }

        /// <summary>
        /// Warning counterpart of the two helpers above; it uses the same source name and passes
        /// the arguments to SafeLogWarning unchanged.
        /// </summary>
        private static void LogWarning(IAgentManager agentManager, string message, params object[] args)
        {
            agentManager.SafeLogWarning("UsageAggregatorInit", message, args);
        }
    }
}
