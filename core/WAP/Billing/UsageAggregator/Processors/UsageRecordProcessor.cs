/*
 * Pulls usage records in batches and passes them to a processing handler, but only while this
 * instance holds mastership. The constructor parses string settings into counts and time spans,
 * and Initialize then builds the handler, the master/slave manager and the scheduler, whose
 * callback is ProcessRecordsHandlerAsync. Each callback run fetches WAP records (in WAP
 * deployments) plus unprocessed raw usage rows from the repository. It processes them with retries
 * and keeps fetching until a batch comes back empty. Repeated failure stops the scheduler.
 * Otherwise the run checks how long ago usage was last seen, logs a throttled warning, and returns
 * the polling interval.
 */
namespace SelbeLix.WAP.Billing.UsageAggregator.Processors
{
    using Common;
    using Common.Agent;
    using Common.Contracts;
    using Settings;
    using System;
    using RawUsage;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Threading.Tasks;
    using Billing.Common.Settings;
    using SelbeLix.Billing.Contracts;

    /// <summary>
    /// UsageRecord Processor
    /// </summary>
    internal sealed class UsageRecordProcessor : IClosable, IDisposable
    {
        /// <summary>
        /// Also serves as the state key through StateName, so state and log entries share one name.
        /// </summary>
        private const string LogSourceName = "UsageRecordProcessor";
        /// <summary>
        /// Total attempts per batch, not extra retries: ProcessInternalWithRetries starts at 5 and
        /// decrements after each failed attempt, giving attempts at 5, 4, 3, 2, 1.
        /// </summary>
        private const int MaxErrorRetries = 5;

        internal class Result
        {
            public bool IsSuccess { get; set; }
        }

        /// <summary>
        /// state name
        /// </summary>
        public static string StateName => LogSourceName;

        /// <summary>
        /// Scheduler
        /// </summary>
        private Scheduler scheduler;

        /// <summary>
        /// AgentManager
        /// </summary>
        private IAgentManager agentManager;
        /// <summary>
        /// StateManager.
        /// </summary>
        private IStateManager stateManager;

        /// <summary>
        /// The <see cref="IBillingUsageProcessor"/>.
        /// </summary>
        private IBillingUsageProcessor usageProcessor;
        /// <summary>
        /// The <see cref="UsageProcessingHandler"/>.
        /// </summary>
        private UsageProcessingHandler handler;
        /// <summary>
        /// The poll interval.
        /// </summary>
        private TimeSpan pollingInterval;

        /// <summary>
        /// Passed to the scheduler and also used as the delay between failed processing attempts.
        /// </summary>
        private TimeSpan errorBackoffInterval;

        /// <summary>
        /// Master/slave manager deciding whether this instance processes usage.
        /// </summary>
        private MasterSlaveManager masterSlaveManager;

        /// <summary>
        /// Caps the WAP fetch and the raw-usage fetch separately, so one fetch can return up to
        /// twice this many records.
        /// </summary>
        private int batchSize;
        private int catchupHoursForRawUsage;
        private int catchUpHoursForLastSeenTime;
        /// <summary>
        /// Stays false unless the usage extensibility license check in Initialize passes.
        /// </summary>
        private bool _includeExtendedResourcePropeties { get; set; }

        private IUsageRecordSource _usageRecordSource;
        private UsageProcessorSettings _settings;
        private readonly CoreSettings _coreSettings;
        private readonly ISelbeLixBillingRepositoryFactory _repoFactory;
        private readonly bool _isWapDeployment;

        public UsageRecordProcessor(
            IBillingUsageProcessor usageProcessor,
            UsageProcessorSettings settings,
            CoreSettings coreSettings,
            string instanceIdentifier,
            IStateManager stateManager,
            IAgentManager agentManager,
            IUsageRecordSource usageRecordSource,
            ISelbeLixBillingRepositoryFactory repoFactory,
            bool isWapDeployment)
        {
            _settings = settings;
            _coreSettings = coreSettings;
            _repoFactory = repoFactory;
            _isWapDeployment = isWapDeployment;

            // int.Parse throws on missing or non-numeric settings, so a bad value stops
            // construction before any component is built.
            var cursorReadBatchSize = int.Parse(settings.ReadBatchSize);
            var newPollingInterval = TimeSpan.FromSeconds(int.Parse(settings.PollingIntervalSeconds));
            var newErrorBackoffInterval = TimeSpan.FromSeconds(int.Parse(settings.ErrorBackoffIntervalSeconds));
            var masterExpirationDelta = TimeSpan.FromSeconds(int.Parse(settings.IsMasterExpirationInSeconds));
            var catchupHoursRaw = int.Parse(settings.CatchupHoursForRawUsage);

            this.Initialize(usageProcessor, cursorReadBatchSize, newPollingInterval, newErrorBackoffInterval,
                instanceIdentifier, masterExpirationDelta, catchupHoursRaw,
                stateManager, agentManager, usageRecordSource);
        }

        /// <summary>
        /// Initializes the processor state, handler, master/slave manager and scheduler.
        /// </summary>
        private void Initialize(
            IBillingUsageProcessor billingUsageProcessor,
            int cursorReadCount,
            TimeSpan newPollingInterval,
            TimeSpan newErrorBackoffInterval,
            string instanceIdentifier,
            TimeSpan masterExpirationDelta,
            int catchupHours,
            IStateManager stateMgr,
            IAgentManager agentMgr,
            IUsageRecordSource usageRecordSource)
        {
            this.batchSize = cursorReadCount;

            this.stateManager = stateMgr;
            this.agentManager = agentMgr;

            _usageRecordSource = usageRecordSource;

            this.usageProcessor = billingUsageProcessor;
            this.pollingInterval = newPollingInterval;
            this.errorBackoffInterval = newErrorBackoffInterval;
            this.catchupHoursForRawUsage = catchupHours;
            this.catchUpHoursForLastSeenTime = 3; // UsageProcessor API Server is expected to keep running at all times and usage will keep flowing. Some intermediate failure would be expected. 8SP2 is not expected to fail. But if we do not receive anything for 3 hours, then this tells us something is wrong.

            if (LicenseHelper.IsUsageExtensibilityLicenseEnabled(this._coreSettings))
            {
                // A missing or unparseable setting counts as true; only a value that parses as a
                // bool is honoured. Example: "false" gives false, while "" or "yes" gives true.
                _includeExtendedResourcePropeties = !bool.TryParse(_settings.IncludeExtendedResourcePropeties, out bool _) || bool.Parse(_settings.IncludeExtendedResourcePropeties);
            }

            // stateManager and agentManager must be assigned above, because the handler receives
            // these fields rather than the parameters.
            this.handler = new UsageProcessingHandler(_repoFactory, billingUsageProcessor, stateManager, agentManager, this.catchupHoursForRawUsage);
            this.masterSlaveManager = new MasterSlaveManager(StateName, instanceIdentifier, masterExpirationDelta, this.stateManager);
            // The scheduler is created last so that every field its callback reads is already set;
            // Start must not run before construction completes.
            this.scheduler = new Scheduler(StateName, this.ProcessRecordsHandlerAsync, errorBackoffInterval);
        }

        /// <summary>
        /// Starts the scheduler.
        /// </summary>
        public void Start()
        {
            this.scheduler.Invoke();
        }

        /// <summary>
        /// Stops the scheduler.
        /// </summary>
        /// <param name="timeout">
        /// The duration which the operation has to complete
        /// </param>
        /// <returns>
        /// A Task which will be notified once the operation is complete
        /// </returns>
        public Task<bool> CloseAsync(TimeSpan timeout) => this.scheduler.StopAsync(timeout);

        internal async Task<TimeSpan> ProcessRecordsHandlerAsync()
        {
            // A non-master instance does no work and simply waits one polling interval before
            // asking again.
            if (false == await this.masterSlaveManager.IsMaster())
            {
                return this.pollingInterval;
            }

            var usageRecords = await this.FetchUsageRecords();
            // With nothing to process, LastProcessedTime is moved forward to the start of the
            // catch-up window. It only ever moves forward, never back.
            if (usageRecords.Records.Count == 0)
            {
                var state = this.stateManager.GetState(StateName);
                var lastCatchupWindowHour = UsageProcessingHandler.GetLastCatchupWindowHour(DateTime.UtcNow, this.catchupHoursForRawUsage);
                if (state.LastProcessedTime < lastCatchupWindowHour)
                {
                    this.stateManager.UpdateState(StateName, lastCatchupWindowHour);
                }
            }

            // Stop requests and mastership are rechecked before every batch, so losing mastership
            // mid-drain ends the loop after the current batch.
            while (this.scheduler.IsStopping == false && await this.masterSlaveManager.IsMaster() && usageRecords.Records.Count > 0)
            {
                if ((await this.ProcessInternalWithRetries(usageRecords, MaxErrorRetries)).IsSuccess == false)
                {
                    var msg = "FATAL: StoppingUsageCollection - Administrator to intervene";
                    this.agentManager.SafeLogError(LogSourceName, msg);
                    // The stop is not awaited, because awaiting it from inside the scheduler's own
                    // callback is unnecessary here; returning zero ends this run.
                    this.scheduler.StopAsync(TimeSpan.MaxValue);
                    //No need to wait for the scheduler to finish.
                    return TimeSpan.Zero;
                }

                usageRecords = await this.FetchUsageRecords();
            }

            this.CheckLastSeenTimeAndAlert();
            return this.pollingInterval;
        }

        /// <summary>
        /// Exceptions are logged and swallowed here, and a default UsageRecordsFetched is returned
        /// instead.
        /// </summary>
        private async Task<UsageRecordsFetched> FetchUsageRecords()
        {
            try
            {
                var usageRecordsToProcess = new UsageRecordList();

                if (_isWapDeployment)
                {
                    // WAP records are read after the last stored usage ID, so the stored ID acts
                    // as the read cursor.
                    var wapLastId = await this.stateManager.GetLastUsageIdAsync(StateName);
                    var sw = new Stopwatch();
                    sw.Start();
                    var usageRecords = await _usageRecordSource.GetRecordsAsync(wapLastId, this.batchSize, false);
                    sw.Stop();
                    Log.WriteDebug(LogSourceName, $"UsageRecordProcessor: Fetched {usageRecords.Count} WAP records in {sw.Elapsed.TotalSeconds:0.00} seconds. LastId: {wapLastId}");

                    var wapSource = UsageSourceEnum.System.ToString();
                    // Every WAP record is tagged with the System source name, which
                    // UpdateLastProcessedTime later filters on.
                    usageRecords.ForEach(ur => ur.UsageSourceString = wapSource);

                    if (_includeExtendedResourcePropeties && usageRecords.Count > 0)
                    {
                        this.IncludeExtendedPropertiesForSystemCenter(usageRecords);
                    }

                    usageRecordsToProcess.AddRange(usageRecords);
                }
                else
                {
                    Log.WriteDebug(LogSourceName, $"UsageRecordProcessor: Wap deployment is set to 'false'.");
                }

                // Raw usage rows are read whether or not this is a WAP deployment.
                var extensionUsageRecords = this.GetExtensionRecords(this.batchSize);
                usageRecordsToProcess.AddRange(extensionUsageRecords.Records);

                // RawUsageIds come only from the raw usage rows; WAP records contribute none.
                return new UsageRecordsFetched()
                {
                    Records = usageRecordsToProcess,
                    RawUsageIds = extensionUsageRecords.RawUsageIds
                };
            }
            catch (Exception e)
            {
                var msg = $"Error fetching UsageRecords from Usage Source. Exception: {e.ToString()}";
                this.agentManager.SafeLogError(LogSourceName, msg);
            }

            return new UsageRecordsFetched();
        }

        /// <summary>
        /// Copies properties from stored raw usage rows onto System Center VM records. It first
        /// looks for a row whose time window contains the WAP record, then falls back to the latest
        /// row for the same VM. Only keys missing from the WAP record are added, so existing WAP
        /// values win.
        /// </summary>
        private void IncludeExtendedPropertiesForSystemCenter(UsageRecordList wapUsageRecords)
        {
            using (var db = this._repoFactory.Create())
            {
                var scVmRecords = wapUsageRecords.Where(wr => wr.ProviderName == "systemcenter" && wr.ServiceType == "VirtualMachine");
                foreach (var scVmWapRecord in scVmRecords)
                {
                    var scVmId = scVmWapRecord.Properties["VMId"];

                    // Each matching VM record costs one query, plus a second query when no
                    // containing window is found.
                    var scVmRawRecord = db.GetRawUsageRecords(r => r.ProviderName == scVmWapRecord.ProviderName &&
                                                                r.ServiceType == scVmWapRecord.ServiceType &&
                                                                r.ResourceId == scVmId &&
                                                                scVmWapRecord.StartTime >= r.StartTime &&
                                                                scVmWapRecord.EndTime <= r.EndTime).FirstOrDefault();

                    if (scVmRawRecord == null)
                    {
                        //For running VMs; the VMUtilization WAP event will have EndTime as the hour granuarity.
                        //Find the most recent RawUsage (MAS) record from the DB, for this VM.
                        scVmRawRecord = db.GetRawUsageRecords(r => r.ProviderName == scVmWapRecord.ProviderName && r.ServiceType == scVmWapRecord.ServiceType && r.ResourceId == scVmId).OrderByDescending(r => r.StartTime).FirstOrDefault();
                    }

                    var rawRecord = scVmRawRecord;
                    if (rawRecord != null)
                    {
                        foreach (var keyValue in rawRecord.Properties)
                        {
                            if (!scVmWapRecord.Properties.ContainsKey(keyValue.Key))
                            {
                                scVmWapRecord.Properties.Add(keyValue.Key, keyValue.Value);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The existence check avoids the full read when nothing is pending; otherwise up to
        /// batchSize unprocessed rows are read and mapped.
        /// </summary>
        private UsageRecordsFetched GetExtensionRecords(int batchSize)
        {
            var records = new UsageRecordsFetched()
            {
                Records = new UsageRecordList(),
                RawUsageIds = new List<long>()
            };

            using (var db = this._repoFactory.Create())
            {
                var isAnyRecords = db.IsAnyRawUsageRecords(r => !r.IsProcessed);
                if (isAnyRecords)
                {
                    var rawUsageRecords = db.GetRawUsageRecords(r => !r.IsProcessed, null, batchSize).ToList();
                    var usageRecords = rawUsageRecords.Select((r) =>
                    {
                        var usageRecord = Persistence.Sql.Data.UsageRecordData.MapToUsageRecord(r);
                        // A mapped record with no positive event ID takes the row ID instead.
                        // Example: EventId 0 on row 42 becomes EventId 42.
                        if (usageRecord.EventId <= 0)
                        {
                            usageRecord.EventId = r.Id;
                        }
                        return usageRecord;
                    }).ToList();

                    records.Records.AddRange(usageRecords);
                    // IDs are collected in the same order as the rows read.
                    records.RawUsageIds.AddRange(rawUsageRecords.Select((r) => { return r.Id; }));
                }
            }

            return records;
        }

        /// <summary>
        /// A success returns at once. A retriable DataProcessingException or a non-fatal exception
        /// leads to a backoff delay and another attempt. Non-retriable and fatal errors are
        /// rethrown to the scheduler instead of yielding a failed Result.
        /// </summary>
        private async Task<Result> ProcessInternalWithRetries(UsageRecordsFetched usageRecords, int maxRetries)
        {
            var retryCount = maxRetries;
            do
            {
                var stopWatch = Stopwatch.StartNew();
                try
                {
                    await this.handler.Process(usageRecords, StateName, stopWatch, _isWapDeployment);

                    return new Result()
                    {
                        IsSuccess = true
                    };
                }
                catch (DataProcessingException ex)
                {
                    if (ex.IsRetriable == false)
                    {
                        Log.WriteError(LogSourceName, "ErrorProcessingBatch: {0}. Will exit !!", ex.ToString());
                        throw;
                    }
                    Log.WriteWarning(LogSourceName, "ErrorProcessingBatch: {0}. Will retry.", ex.ToString());
                }
                catch (Exception e)
                {
                    Log.WriteError(LogSourceName, "ErrorProcessingBatch: {0}", e.ToString());
                    // Non-fatal general exceptions are treated like retriable ones, while fatal
                    // ones propagate immediately.
                    if (e.IsFatal())
                    {
                        throw;
                    }
                }
                finally
                {
                    stopWatch.Stop();
                }
                // The delay also runs after the final failed attempt, so a failed batch costs five
                // backoff intervals in total.
                await Task.Delay(this.errorBackoffInterval);
            } while (--retryCount > 0);

            return new Result()
            {
                IsSuccess = false
            };
        }

        private void UpdateLastProcessedTime()
        {
            using (var db = _repoFactory.Create())
            {
                var wapSourceName = UsageSourceEnum.System.ToString();
                // DefaultIfEmpty yields a null maximum when no hourly rows match, which leaves the
                // state unchanged. Rows with a null source count as System.
                var lastProcessedTime = db.GetBillingHourlyRecords(r => r.UsageSourceString == null || r.UsageSourceString == wapSourceName).Select(r => (DateTime?)r.StartTime).DefaultIfEmpty().Max();
                if (lastProcessedTime.HasValue)
                {
                    this.stateManager.UpdateState(StateName, lastProcessedTime.Value);
                }
            }
        }

        /// <summary>
        /// Records when the stale-usage warning was last logged; null means no warning is
        /// outstanding.
        /// </summary>
        private DateTime? lastSeenTimeErrorRaisedTime = null;

        private void CheckLastSeenTimeAndAlert()
        {
            var state = this.stateManager.GetState(StateName);

            // Without a LastSeenTime the check is skipped entirely, even for non-WAP deployments
            // that compare LastProcessedTime.
            if (!state.LastSeenTime.HasValue) return;

            var timeToCheck = state.LastSeenTime.Value;
            // Non-WAP deployments measure staleness from LastProcessedTime instead of
            // LastSeenTime.
            if (!_isWapDeployment) timeToCheck = state.LastProcessedTime;

            var timeElapsed = DateTime.UtcNow - timeToCheck;
            // Example: the threshold is 3 hours and usage was last seen 4.2 hours ago, so a
            // warning is due unless one was logged in the last half hour.
            if (timeElapsed.TotalHours > catchUpHoursForLastSeenTime)
            {
                //Raise an alert; only once every half hour
                var raiseAlert = true;
                if (this.lastSeenTimeErrorRaisedTime.HasValue)
                {
                    var elapsedTimeSinceLastAlert = (DateTime.UtcNow - this.lastSeenTimeErrorRaisedTime.Value).TotalHours;
                    if (elapsedTimeSinceLastAlert < 0.5)
                    {
                        raiseAlert = false;
                    }
                }

                if (raiseAlert)
                {

                    var msg = $"No new usage records received from WAP Usage Service, for the past '{timeElapsed.TotalHours.ToDecimal().RoundDecimal(2)}' hours. " +
                        $"\nLast UsageId received: {state.LastUsageId}" +
                        $"\nLast Usage StartTime (UTC): {timeToCheck}";
                    if (!_isWapDeployment)
                    {
                        msg = $"No new usage records received from MAS Usage Service, for the past '{timeElapsed.TotalHours.ToDecimal().RoundDecimal(2)}' hours. " +
                            $"\nLast Usage StartTime (UTC): {timeToCheck}";
                    }
                    this.agentManager.SafeLogWarning(LogSourceName, msg);
                    this.lastSeenTimeErrorRaisedTime = DateTime.UtcNow;
                }
            }
            else
            {
                // Clearing the stamp after recovery lets the next outage warn on its first check.
                this.lastSeenTimeErrorRaisedTime = null;
            }
        }

        /// <summary>
        /// The record source is nulled after disposal so a repeated call skips it, while the
        /// scheduler and master/slave manager are disposed on every call.
        /// </summary>
        public void Dispose()
        {
            if (this._usageRecordSource != null)
            {
                this._usageRecordSource.Dispose();
                this._usageRecordSource = null;
            }

            this.scheduler.Dispose();
            this.masterSlaveManager.Dispose();
        }
    }
}
