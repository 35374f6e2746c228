/*
 * Periodically runs Process on a dedicated background thread, driven by a timer that stays
 * disarmed until Start. The interlocked running flag lets only one tick proceed at a time; ticks
 * that arrive while a run is in progress return at once, so they are dropped rather than queued.
 * Each tick waits up to ProcessTimeOut for its worker thread. StopAsync halts the timer, claims
 * the flag to wait out an active tick, and then waits for or aborts any worker that remains.
 */
using System;
using System.Linq;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace SelbeLix.WAP.Common
{
    /// <summary>
    /// Base class for scheduled task
    /// </summary>
    public abstract class ScheduledTaskBase : IDisposable
    {
        /// <summary>
        /// 0 means idle and 1 means a tick or StopAsync owns the scheduler; it is changed only
        /// through Interlocked and VolatileWrite.
        /// </summary>
        private int running = 0;
        private volatile bool stopping = false;
        protected string _taskName = null;
        private TimeSpan _interval;
        private Thread processThread = null;
        private Timer timer = null;
        private TimerCallback callback;
        private static readonly TimeSpan TimerInfinite = TimeSpan.FromMilliseconds(-1);

        /// <summary>
        /// Process Logic
        /// </summary>
        public abstract void Process();
        /// <summary>
        /// Max process time out for thread
        /// </summary>
        public TimeSpan ProcessTimeOut { get; set; }

        public bool IsStopping
        {
            get
            {
                return stopping;
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="taskName">Name</param>
        /// <param name="interval">Timespan</param>
        public ScheduledTaskBase(string taskName, TimeSpan interval) : this(taskName, interval, TimeSpan.FromMilliseconds(interval.TotalMilliseconds * 10))
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="taskName">Name</param>
        /// <param name="interval">Timespan</param>
        /// <param name="processingTimeout">Timespan</param>
        public ScheduledTaskBase(string taskName, TimeSpan interval, TimeSpan processingTimeout)
        {
            _taskName = taskName;
            _interval = interval;
            this.ProcessTimeOut = processingTimeout;
            running = 0;
            stopping = false;
            callback = new TimerCallback(DoProcess);
            // Infinite due time and period create the timer disarmed, so nothing runs before
            // Start.
            timer = new Timer(callback, null, Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
        }

        /// <summary>
        /// Start this instance passively
        /// </summary>
        public void Start()
        {
            stopping = false;            
            // A due time of zero fires the first tick immediately; later ticks follow every
            // _interval.
            timer.Change(TimeSpan.Zero, _interval);
        }

        /// <summary>
        /// Stop the background instance and wait for it until stopped.
        /// </summary>
        /// <param name="timeout">TimeOut</param>
        public async Task StopAsync(TimeSpan timeout)
        {
            // Setting stopping before disarming the timer makes any callback already queued return
            // at its first check.
            stopping = true;
            timer.Change(TimerInfinite, TimerInfinite);
            var stopwatch = Stopwatch.StartNew();
            // Once this acquires the flag, it stays at 1 until the end of StopAsync, which blocks
            // new ticks. The loop polls every 10 ms and tries to abort the worker after the
            // timeout; exceptions from Abort are swallowed.
            while (Interlocked.CompareExchange(ref running, 1, 0) != 0)
            {
                await Task.Delay(TimeSpan.FromMilliseconds(10));
                if (stopwatch.ElapsedMilliseconds > timeout.TotalMilliseconds && this.processThread != null && this.processThread.IsAlive)
                {
                    try
                    {
                        this.processThread.Abort();
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            // A worker left over from a run that timed out is waited for, and aborted after the timeout.
            var leftover = this.processThread;
            // processThread is cleared only after a successful Join, so a non-null value here is a
            // worker from a run that timed out.
            while (leftover != null && leftover.IsAlive)
            {
                await Task.Delay(TimeSpan.FromMilliseconds(10));
                if (stopwatch.ElapsedMilliseconds > timeout.TotalMilliseconds)
                {
                    try
                    {
                        leftover.Abort();
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            // Releases the flag so that a later Start can run ticks again.
            Thread.VolatileWrite(ref running, 0);
        }

        /// <summary>
        /// Timer callback, run on a thread-pool thread.
        /// </summary>
        protected void DoProcess(object sender)
        {
            if (stopping)
            {
                return;
            }
            if (Interlocked.CompareExchange(ref running, 1, 0) != 0)
            {
                // Another thread is running
                return;
            }

            try
            {
                // Not entered.
                // Fire actual exec thread
                try
                {
                    // A worker left over from a timed-out run is aborted before a new one starts,
                    // so at most one worker is tracked at a time.
                    if (this.processThread != null)
                    {
                        if (this.processThread.IsAlive)
                        {
                            this.processThread.Abort();
                        }
                    }
                }
                catch (Exception)
                {
                }

                this.processThread = new System.Threading.Thread(SafelyCallProcess);
                this.processThread.IsBackground = true;
                if (!string.IsNullOrEmpty(_taskName))
                {
                    this.processThread.Name = _taskName + "_Process";
                }
                this.processThread.Start();
                // Waits for the end of the execution.
                bool joined = this.processThread.Join(this.ProcessTimeOut - TimeSpan.FromMilliseconds(10));
                // On timeout the worker keeps running and its reference is kept for the next tick
                // or for StopAsync. The finally block still releases the flag.
                if (joined)
                {
                    this.processThread = null;
                }
            }
            catch (Exception ex)
            {
                EventLogLogger.LogError("Error during processing: {0}.\nError-->\n{1}", _taskName, ex);
                Trace.TraceError("Error during processing: {0}.\nError-->\n{1}", _taskName, ex);
            }
            finally
            {
                Thread.VolatileWrite(ref running, 0);
            }
        }

        /// <summary>
        /// Catches every exception from Process, because an exception left unhandled on a worker
        /// thread ends the process. Logging failures are also swallowed so that they cannot escape
        /// either.
        /// </summary>
        public void SafelyCallProcess()
        {
            try
            {
                this.Process();
            }
            catch (Exception ex)
            {
                try
                {
                    EventLogLogger.LogError("Error during processing: {0}.\nError-->\n{1}", _taskName, ex);
                }
                catch
                {
                }
                try
                {
                    Trace.TraceError("Error during processing: {0}.\nError-->\n{1}", _taskName, ex);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// dispose this object instance
        /// </summary>
        public void Dispose()
        {
            // Blocks the calling thread until the stop completes, giving workers 30 s before they
            // are aborted.
            StopAsync(TimeSpan.FromSeconds(30)).Wait();
            timer.Dispose();
            callback = null;
        }
    }
}
