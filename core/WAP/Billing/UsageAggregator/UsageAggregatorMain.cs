/*
 * Runs the aggregator's start and stop cycle and reports it as this machine's agent status. A
 * Scheduler calls StartInternal, which skips the start while this host's agent is already Started,
 * clears a half-finished start, and then runs TryStart on the thread pool. TryStart checks the
 * database once through InitializeCore, builds a fresh UsageProcessors, and sets the status to
 * Started only after every job is initialized. A failed attempt is logged, marked Error and left
 * to the next scheduler run, with a 1 or 5 minute delay returned. Stop halts the scheduler before
 * closing the jobs, so no new start can overlap the shutdown.
 */
using SelbeLix.Billing.WAP.Services;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Agent;
using SelbeLix.WAP.Common;
using System;
using System.Net;

namespace SelbeLix.WAP.Billing.UsageAggregator
{
    public class UsageAggregatorMain
    {
        public static readonly string LogSourceName = "UsageAggregatorMain";
        private readonly string ServiceName;
        private readonly ISelbeLixBillingRepositoryFactory _repoFactory;
        /// <summary>
        /// The DateTime default; nothing in this class reads or writes it after this.
        /// </summary>
        private DateTime _lastRunningTime = DateTime.MinValue;
        private bool _isDbInitialized;

        protected string TypeName
        {
            get { return GetType().Name; }
        }

        public static string ComputerName
        {
            get { return Dns.GetHostName(); }
        }

        public ISelbeLixBillingRepositoryFactory RepoFactory
        {
            get { return _repoFactory; }
        }


        private IAgentManager agentManager = null;
        private UsageProcessors usageProcessors = null;
        private DateTime serviceStartTime;
        private string instanceIdentifier;
        private readonly Scheduler scheduler;
        private bool _isUseSimulationSource = false;
        private bool _isUseSimulationStateManager = false;


        public UsageAggregatorMain(string serviceName, ISelbeLixBillingRepositoryFactory repoFactory, bool isDbInitialized)
        {
            this.ServiceName = serviceName;
            this._repoFactory = repoFactory;
            this._isDbInitialized = isDbInitialized;

            var schedulerDue = TimeSpan.FromMinutes(1);

            // The scheduler is given StartInternal as its callback and a first due time of one
            // minute; each run returns the TimeSpan it hands back.
            this.scheduler = new Scheduler(TypeName, StartInternal, schedulerDue);
        }

        public void Start()
        {
            scheduler.Invoke();
        }

        public void Start(bool isUseSimulationSource, bool isUseSimulationStateManager, bool
            isUseScheduler = true)
        {
            // These flags are stored before any start because TryStart passes them on to
            // UsageProcessors.InitializeJobs.
            this._isUseSimulationSource = isUseSimulationSource;
            this._isUseSimulationStateManager = isUseSimulationStateManager;

            if (isUseScheduler)
            {
                Start();
            }
            else
            {
                // Without the scheduler, StartInternal runs once and the caller blocks for up to
                // five minutes; no retry follows a failure.
                TimeSpan timeout = TimeSpan.FromMinutes(5);
                var schedulerDue = StartInternal();
                schedulerDue.Wait(timeout);
            }
        }

        private async System.Threading.Tasks.Task<TimeSpan> StartInternal()
        {
            try
            {
                // agentManager stays null until the first InitializeCore, so the first attempt
                // skips the status check and goes straight to TryStart.
                if (agentManager != null)
                {
                    // The lookup uses the same host name that UpdateAgentStatus reports, so it
                    // sees this machine's last reported status.
                    AgentInfo existingAgent = agentManager.GetAgent(ComputerName);
                    if (existingAgent != null && existingAgent.Status == AgentStatusEnum.Started)
                    {
                        // In case of multiple Website instances, when Singleton Scheduler runs on only 
                        // one instance. In this case Scheduler needs to wait to know if we are on the chosen
                        // instance or not. The later it is, it continues to wait
                        return TimeSpan.FromMinutes(1);
                    }
                    else if (existingAgent != null && existingAgent.Status != AgentStatusEnum.Stopped)
                    {
                        // Any state other than Started or Stopped (Initializing, Stopping, Error)
                        // is treated as a half-finished start. Closing the jobs clears it before a
                        // fresh attempt, and a failure while closing must not block the restart.
                        try
                        {
                            await CloseAsync();
                        }
                        catch (Exception)
                        {
                        }
                    }
                }

                // A missing agent or a Stopped one also lands here, so TryStart builds every job
                // again from scratch.
                return await System.Threading.Tasks.Task.Run(() => TryStart());
            }
            catch (Exception e)
            {
                LogError("UsageAggregator.StartInternal: InitializationError: '{0}'. Will auto retry after few minutes.", e.ToString());
                // isThrowOnErrors is false so that a failing status update cannot hide the
                // original initialization error.
                UpdateAgentStatus(AgentStatusEnum.Error, isThrowOnErrors: false);
                if (BillingBuildConfigurationHelper.IsDebug())
                {
                    return TimeSpan.FromMinutes(1);
                }
                // we want to automatically restart the service because of any problem in the initialization 
                return TimeSpan.FromMinutes(5);
            }
        }

        private TimeSpan TryStart()
        {
            // Reset on every attempt so LogElapsedTime measures from the start of this attempt.
            serviceStartTime = DateTime.UtcNow;
            LogElapsedTime("Start of TryStart");
            // Must run first: it creates agentManager, which UpdateAgentStatus and every Log
            // method below use.
            InitializeCore();

            UpdateAgentStatus(AgentStatusEnum.Initializing, isThrowOnErrors: false);

            usageProcessors = new UsageProcessors(
                this,
                agentManager,
                instanceIdentifier,
                RepoFactory);
            // If job setup throws, the Started status below is never written, and StartInternal's
            // catch marks the agent Error.
            usageProcessors.InitializeJobs(_isUseSimulationSource, _isUseSimulationStateManager);

            UpdateAgentStatus(AgentStatusEnum.Started, isThrowOnErrors: false);

            LogElapsedTime("End of TryStart");

            return TimeSpan.FromMinutes(1);
        }

        public void Stop()
        {
            try
            {
                UpdateAgentStatus(AgentStatusEnum.Stopping, isThrowOnErrors: false);
                // The scheduler is stopped first so that StartInternal cannot rebuild the jobs
                // while CloseAsync is tearing them down.
                scheduler.StopAsync(TimeSpan.FromSeconds(30)).Wait();
                CloseAsync().Wait(TimeSpan.FromMinutes(5));

                UpdateAgentStatus(AgentStatusEnum.Stopped, isThrowOnErrors: false);
            }
            catch (Exception e)
            {
                LogWarning("ShutdownError", e.ToString());
                UpdateAgentStatus(AgentStatusEnum.Error, isThrowOnErrors: false);
            }
        }

        internal void InitializeCore()
        {
            this.LogElapsedTime("Starting InitializeCore");

            // Example: host HOST1 running as process 4321 gives "HOST1|4321", which is passed to
            // UsageProcessors.
            instanceIdentifier = Dns.GetHostName() + "|" + System.Diagnostics.Process.GetCurrentProcess().Id;

            agentManager = new AgentManagerService(RepoFactory);
            UpdateAgentStatus(AgentStatusEnum.Initializing, isThrowOnErrors: false);



            // The database check runs only until it passes once per instance; the flag is set only
            // after both checks succeed, so a failed check is repeated on the next attempt.
            if (!_isDbInitialized)
            {
                // Initializes Db
                using (var repo = RepoFactory.Create())
                {
                    repo.Initialize(isAutoMigrate: false, isSeedData: false);

                    var status = RPSettingsService.GetDbVersionStatus(repo);
                    if (!status.IsLatestDbVersion)
                    {
                        // These throws end the start attempt; StartInternal logs them, marks the
                        // agent Error and returns the retry delay.
                        throw new SelbeLixOpError($"Expected DB Version: {status.ActualVersion}, " +
                            $"Found: {status.ExpectedVersion}. " +
                            $"Please upgrade the Usage and Billing Database or Windows Service to latest.");
                    }

                    if (!status.IsContextFullyInitialized)
                    {
                        throw new SelbeLixOpError(
                            $"DB Context couldn't be initialized. Error: {status.ContextInitilizationError}");
                    }

                    _isDbInitialized = true;
                }
            }

            this.LogElapsedTime("End of InitializeCore");
        }

        internal async System.Threading.Tasks.Task CloseAsync()
        {
            LogInfo("ShuttingDownService");

            if (usageProcessors != null)
            {
                try
                {
                    // closing all the running jobs and tasks
                    usageProcessors.Dispose();
                }
                catch (Exception ex)
                {
                    // Errors from closing the jobs are swallowed unless IsFatal reports them as
                    // fatal, so a shutdown goes on past a single failing job.
                    if (SelbeLix.WAP.Billing.Common.ExceptionExtensions.IsFatal(ex))
                        throw;
                }

                // Clearing the field lets TryStart build a new set and makes a second CloseAsync
                // skip the disposal.
                usageProcessors = null;
            }

            LogInfo("ShutdownCompleted");
        }

        #region LoggingAndDiagnostics

        public void LogElapsedTime(string desc)
        {
            var elapsed = DateTime.UtcNow - serviceStartTime;
            this.LogInfo("{0} - @ {1} - Elapsed Time: {2}\nStart Time (UTC): {3}"
                , this.ServiceName, desc, elapsed, serviceStartTime);
        }

        /// <summary>
        /// All three log helpers go through agentManager, so they depend on InitializeCore having
        /// run.
        /// </summary>
        public void LogError(string message, params object[] args)
        {
            this.agentManager.SafeLogError(LogSourceName, message, args);
        }

        public void LogInfo(string message, params object[] args)
        {
            this.agentManager.SafeLogInfo(LogSourceName, message, args);
        }

        public void LogWarning(string message, params object[] args)
        {
            this.agentManager.SafeLogWarning(LogSourceName, message, args);
        }

        #endregion

        private void UpdateAgentStatus(AgentStatusEnum status, bool isThrowOnErrors = true)
        {
            try
            {
                // The report is keyed by this machine's host name, which StartInternal later uses
                // to look the agent up again.
                agentManager.UpdateAgentStatus(new AgentInfo
                {
                    AgentVersion = 20160425,
                    ComputerName = ComputerName,
                    IpAddress = Common.SharedUtils.IPAddressHelper.GetMachineIPAddress(),
                    Status = status
                });
            }
            catch (Exception e)
            {
                // Every call in this class passes false, so a failed status update is logged and
                // the start or stop goes on.
                if (isThrowOnErrors)
                    throw;
                LogError($"UsageAggregatorMain.UpdateAgentStatus: Error: {e.Message}. {e.InnerException?.Message}");
            }
        }
    }
}
