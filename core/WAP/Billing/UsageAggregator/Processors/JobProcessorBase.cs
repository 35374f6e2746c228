/*
 * Runs the polling loop shared by the billing processors. A scheduler repeatedly calls
 * ProcessEventsHandlerAsync, which does work only while the master-slave manager reports this
 * instance as master, and returns the delay before the next call. Subclasses supply DoProcessing,
 * whose result says whether another pass should follow at once, and may set SendHeartBeat to
 * report liveness. Nothing runs until Start is called, and CloseAsync stops the scheduler. A
 * throttled record-count logger and a timestamped file writer are also offered to subclasses.
 */
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Agent;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.UsageAggregator.Settings;
using System;
using System.IO;
using System.Threading.Tasks;

namespace SelbeLix.WAP.Billing.UsageAggregator.Processors
{
    internal abstract class JobProcessorBase : IClosable
    {
        protected Scheduler scheduler;
        protected TimeSpan pollingInterval;
        protected TimeSpan errorBackoffInterval;
        protected MasterSlaveManager masterSlaveManager;
        protected IStateManager stateManager;
        protected IAgentManager agentManager;
        protected int _batchSize;
        protected bool _isUseSimulationSource = false;
        /// <summary>
        /// Null here; every call site uses ?. so heartbeats are simply skipped unless a subclass
        /// assigns a delegate.
        /// </summary>
        protected HeartBeatDelegate SendHeartBeat;

        protected string TypeName {  get { return GetType().Name; } }

        /// <summary>
        /// Only LogRecordsProcessedInfo uses this, to throttle zero-record messages; starting at
        /// MinValue lets the first such message through.
        /// </summary>
        DateTime lastZeroRecordsInfoLogTime = DateTime.MinValue;

        private const int ErrorRetryCount = 5;

        protected JobProcessorBase(JobProcessorBaseSettings settings, string instanceIdentifier, IStateManager stateManager,
            IAgentManager agentManager)
        {
            // A null or empty ReadBatchSize gives a batch size of zero. The other three settings
            // are parsed with int.Parse as whole seconds, so a missing or non-numeric value throws
            // here.
            var batchSize = settings.ReadBatchSize.IsNullOrEmpty() ? 0 : int.Parse(settings.ReadBatchSize);
            Initialize(batchSize,
                TimeSpan.FromSeconds(int.Parse(settings.PollingIntervalSeconds)),
                TimeSpan.FromSeconds(int.Parse(settings.ErrorBackoffIntervalSeconds)),
                instanceIdentifier,
                TimeSpan.FromSeconds(int.Parse(settings.IsMasterExpirationInSeconds)),
                stateManager,
                agentManager);
        }

        protected JobProcessorBase(int batchSize,
             TimeSpan pollingInterval,
             TimeSpan errorBackoffInterval,
             string instanceIdentifier,
             TimeSpan isMasterExpiration,
             IStateManager stateManager)
        {
            Initialize(batchSize,
                pollingInterval,
                errorBackoffInterval,
                instanceIdentifier,
                isMasterExpiration,
                stateManager);
        }

        /// <summary>
        /// Both constructors end up here; the agent manager stays null when the TimeSpan overload
        /// is used. TypeName is the runtime subclass name, so it names both the master-slave
        /// manager and the scheduler.
        /// </summary>
        private void Initialize(int batchSize,
            TimeSpan _pollingInterval,
            TimeSpan _errorBackoffInterval,
            string instanceIdentifier,
            TimeSpan isMasterExpiration,
            IStateManager _stateManager,
             IAgentManager _agentManager = null)
        {
            this._batchSize = batchSize;
            this.stateManager = _stateManager;
            this.pollingInterval = _pollingInterval;
            this.errorBackoffInterval = _errorBackoffInterval;
            this.agentManager = _agentManager;

            masterSlaveManager = new MasterSlaveManager(TypeName, instanceIdentifier, isMasterExpiration, this.stateManager);
            scheduler = new Scheduler(TypeName, ProcessEventsHandlerAsync, _errorBackoffInterval);
        }

        public void Start()
        {
            scheduler.Invoke();
        }

        /// <summary>
        /// Returns an already completed true when no scheduler exists; otherwise the result is
        /// whatever the scheduler's stop reports within the timeout.
        /// </summary>
        public virtual Task<bool> CloseAsync(TimeSpan timeout)
        {
            if (scheduler == null)
            {
                return Task.FromResult(true);
            }
            return scheduler.StopAsync(timeout);
        }

        /// <summary>
        /// A non-master instance only sends a heartbeat flagged false and asks to be called again
        /// after one polling interval. As master, it keeps calling DoProcessing with a heartbeat
        /// before each pass. It continues while the scheduler is not stopping, mastership still
        /// holds and the last pass returned true. Fatal exceptions are rethrown to the scheduler;
        /// others use up the retry budget.
        /// </summary>
        internal async Task<TimeSpan> ProcessEventsHandlerAsync()
        {
            if (!await masterSlaveManager.IsMaster())
            {
                SendHeartBeat?.Invoke(TypeName,false, null);
                return pollingInterval;
            }
            SendHeartBeat?.Invoke(TypeName, true, null);
        
            bool isContinue = true;
            // The budget counts errors across the whole call, not consecutive ones; successful
            // passes in between do not restore it.
            var errRetryCount = ErrorRetryCount;

            do
            {
                SendHeartBeat?.Invoke(TypeName, true, null);
                bool isError = false;

                try
                {
                     isContinue = await DoProcessing();
                }
                catch (Exception e)
                {
                    Log.WriteWarning(TypeName, "EventProcessingError: {0}", e.ToString());
                    if (e.IsFatal())
                    {
                        throw;
                    }
                    // When DoProcessing throws, isContinue keeps its earlier value, which is true
                    // because a false would already have ended the loop. So after the backoff the
                    // loop tries again unless stopping or mastership changed.
                    isError = true;
                }
                if (isError)
                {
                    // With 5 retries there are four delays; the fifth error in one pass delays the
                    // next run.
                    if (--errRetryCount > 0)
                    {
                        await Task.Delay(errorBackoffInterval);
                    }
                    else
                    {
                        Log.WriteError(TypeName, "Delaying Processing");
                        // The returned interval is the backoff plus three polling intervals, for
                        // example 30 s plus 3 × 60 s gives 210 s.
                        return TimeSpan.FromSeconds(errorBackoffInterval.TotalSeconds + (pollingInterval.TotalSeconds * 3));
                    }
                }
            }
            while ((!scheduler.IsStopping) && await masterSlaveManager.IsMaster() == true && isContinue == true);

            // Normal exit, whether DoProcessing asked to stop, the scheduler is stopping or
            // another instance became master.
            return pollingInterval;
        }

        internal abstract Task<bool> DoProcessing();

        /// <summary>
        /// Positive counts always log. Zero or negative counts log at most once per seven minutes:
        /// for example, empty passes at 0, 3 and 8 minutes log at 0 and 8 only.
        /// </summary>
        protected void LogRecordsProcessedInfo(int recordsCount, TimeSpan timeTaken)
        {
            if (recordsCount <= 0)
            {
                if (DateTime.UtcNow - lastZeroRecordsInfoLogTime < TimeSpan.FromMinutes(7))
                {
                    return;
                }
                lastZeroRecordsInfoLogTime = DateTime.UtcNow;
            }

            Log.WriteInfo(TypeName, "{0}: Processed {1} records in {2} time", TypeName, recordsCount, timeTaken);
        }


        /// <summary>
        /// Prefixes the name with local time down to ten-millionths of a second, so files with the
        /// same name written in the same second still differ. The file goes under "logs", or under
        /// logDirectory when it is given, beneath the application base directory, which is created
        /// when absent.
        /// </summary>
        public static void WriteLogFile(string fileName, byte[] fileContent, string logDirectory = null)
        {
            string currentTimeForFileNamePrefix = DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss-fffffff");
            string newFileName = string.Format("{0}-{1}", currentTimeForFileNamePrefix, fileName);

           string rootDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, logDirectory ?? "logs");

            var tempFilePath = Path.Combine(rootDir, newFileName);

            if (!Directory.Exists(rootDir))
            {
                Directory.CreateDirectory(rootDir);
            }
            // Only an IOException from the write is caught and ignored, so such a failure produces
            // neither a file nor a log entry; the directory creation above sits outside the try
            // and can still throw.
            try
            {
                File.WriteAllBytes(tempFilePath, fileContent);
            }
            catch (IOException)
            {
                
            }
            
        }
    }
}
