/*
 * Runs the abstract Process method on a timer: each tick of DoProcess starts Process on a new
 * background thread and waits for it up to the processing timeout. The isExecutingProcess flag,
 * claimed with Interlocked, lets only one tick work at a time, and ticks that arrive meanwhile
 * return at once. A worker that outlives its timeout is left running, and is aborted by the next
 * tick or by StopAsync. Start arms the timer, StopAsync disarms it and waits for the current run,
 * and Dispose calls StopAsync with a 30-second limit before disposing the timer.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SelbeLix.WAP.Common.Utility;

namespace SelbeLix.WAP.Common
{
    /// <summary>
    /// Timer task base class.
    /// </summary>
    public abstract class ScheduledTaskBase : IDisposable
    {
        /// <summary>
        /// Holds 0 when idle and 1 while a tick or StopAsync owns execution; changed only through
        /// Interlocked and VolatileWrite.
        /// </summary>
        private int isExecutingProcess;
        /// <summary>
        /// Volatile so that timer threads see a stop request without locking.
        /// </summary>
        private volatile bool isStopping;
        protected string _taskName;
        private TimeSpan _interval;
        private TimeSpan operationTimeOut;
        private Thread thread;
        private Timer timer;
        private TimerCallback timerCallback;
        /// <summary>
        /// For Timer.Change, -1 ms means infinite, so passing it as both due time and period
        /// disarms the timer.
        /// </summary>
        private static readonly TimeSpan DueTimeDelay = TimeSpan.FromMilliseconds(-1);

        /// <summary>
        /// ScheduledTaskBase constructor
        /// </summary>
        /// <param name="taskName">Task name</param>
        /// <param name="interval">Interval between runs</param>
        public ScheduledTaskBase(string taskName,TimeSpan interval):this(taskName,interval,TimeSpan.FromMilliseconds(interval.TotalMilliseconds * 10))
        {
        }
        /// <summary>
        /// ScheduledTaskBase constructor
        /// </summary>
        /// <param name="taskName">Task name</param>
        /// <param name="interval">Interval between runs</param>
        /// <param name="processingTimeout">Processing timeout</param>
        public ScheduledTaskBase(string taskName,TimeSpan interval,TimeSpan processingTimeout)
        {
            this._taskName = taskName;
            this._interval = interval;
            // With the shorter constructor the timeout is ten times the interval; for example, a
            // 30-second interval gives a 300-second timeout.
            this.ProcessTimeOut = processingTimeout;
            isExecutingProcess = 0;
            isStopping = false;
            this.timerCallback = new TimerCallback(this.DoProcess);
            // Created disarmed, with infinite due time and period, so nothing runs until Start.
            this.timer = new Timer(this.timerCallback, null, Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
        }


        /// <summary>
        /// Gets or sets the processing timeout
        /// </summary>
        public TimeSpan ProcessTimeOut
        {
            get
            {
                return this.operationTimeOut;
            }
            set
            {
                this.operationTimeOut = value;
            }
        }

       /// <summary>
       /// Gets whether the task is stopping
       /// </summary>
        public bool IsStopping
        {
            get
            {
                return this.isStopping;
            }
        }

        /// <summary>
        /// Start the task pool
        /// </summary>
        public void Start()
        {
            isStopping = false;
            // The first run starts immediately and then one every interval; ticks that find a run
            // in progress are skipped, not queued.
            this.timer.Change(TimeSpan.Zero, this._interval);
        }

        /// <summary>
        /// Method to stop the task pool 
        /// </summary>
        /// <param name="timeout">Timeout</param>
        public async Task StopAsync(TimeSpan timeout)
        {
            // Set first so that any tick already dispatched returns before it claims the flag.
            this.isStopping = true;
            this.timer.Change(DueTimeDelay, DueTimeDelay);
            Stopwatch stopWatch = Stopwatch.StartNew();
            // Claiming the flag itself means no new tick can start while stopping. While a tick
            // holds the flag, this polls every 10 ms and, once the timeout has passed, aborts the
            // worker on every poll until the tick lets go.
            while (Interlocked.CompareExchange(ref this.isExecutingProcess, 1, 0) != 0)
            {
                await Task.Delay(TimeSpan.FromMilliseconds(10)).ConfigureAwait(false);
                if (stopWatch.ElapsedMilliseconds > timeout.TotalMilliseconds)
                {
                    if (this.thread != null && this.thread.IsAlive)
                    {
                        try
                        {
                            this.thread.Abort();
                        }
                        catch (Exception) { }
                    }
                }
            }
            // A worker left over from a run that outlived its join timeout is waited for, and
            // aborted once the timeout has passed.
            while (this.thread != null && this.thread.IsAlive)
            {
                await Task.Delay(TimeSpan.FromMilliseconds(10)).ConfigureAwait(false);
                if (stopWatch.ElapsedMilliseconds > timeout.TotalMilliseconds)
                {
                    try
                    {
                        this.thread.Abort();
                    }
                    catch (Exception) { }
                }
            }
            // Releases the flag so the task can run again after a later Start.
            Thread.VolatileWrite(ref this.isExecutingProcess, 0);
        }

        /// <summary>
        /// Execute the method
        /// </summary>
        /// <param name="sender">Sender</param>
        protected void DoProcess(object sender)
        {
            if (this.isStopping)
            {
                return;
            }

            // Only one tick can claim the flag; a tick that loses returns without running, so a
            // run longer than the interval causes ticks to be skipped.
            if (Interlocked.CompareExchange(ref this.isExecutingProcess, 1, 0) != 0)
            {
                return;
            }
            try
            {
                try
                {
                    // A worker left over from an earlier run that exceeded its timeout is aborted
                    // before a new worker starts.
                    if (this.thread != null && this.thread.IsAlive)
                    {
                        this.thread.Abort();
                    }
                }
                catch (Exception) { }
                this.thread = new Thread(this.SafelyCallProcess);
                this.thread.IsBackground = true;
                if (!string.IsNullOrEmpty(_taskName))
                {
                    this.thread.Name = _taskName +"Process";
                }
                this.thread.Start();
                // The wait is 10 ms shorter than ProcessTimeOut; for example, a 300-second timeout
                // joins for 299.99 seconds.
                bool success = this.thread.Join(ProcessTimeOut - TimeSpan.FromMilliseconds(10));
                // Only a finished worker is forgotten; one that timed out stays referenced so the
                // next tick or StopAsync can abort it.
                if (success)
                {
                    this.thread = null;
                }
            }
            catch (Exception e)
            {
                EventLogLogger.LogError(Resources.ScheduledTaskBase_Log_ErrorInProcessing, _taskName, e);
                Trace.TraceError(Resources.ScheduledTaskBase_Log_ErrorInProcessing, _taskName, e);
            }
            finally
            {
                // Released even after a timeout, so the next tick can run while a timed-out worker
                // is still alive.
                Thread.VolatileWrite(ref this.isExecutingProcess, 0);
            }
        }

        /// <summary>
        /// Calls the process and logs any error it raises
        /// </summary>
        public void SafelyCallProcess()
        {
            // Exceptions from Process are caught here because an unhandled exception on a worker
            // thread would end the process. Each log call is guarded on its own so that a failing
            // logger cannot escape either.
            try
            {
                this.Process();
            }
            catch (Exception e)
            {
                try
                {
                    EventLogLogger.LogError(Resources.ScheduledTaskBase_Log_ErrorInProcessing, _taskName, e);
                }
                catch
                { }
                try
                {
                    Trace.TraceError(Resources.ScheduledTaskBase_Log_ErrorInProcessing, _taskName, e);
                }
                catch
                { }
            }
        }

        /// <summary>
        /// Performs the scheduled work
        /// </summary>
        public abstract void Process();
        /// <summary>
        /// Stops and disposes the scheduled task
        /// </summary>
        public void Dispose()
        {
            // Waits for StopAsync with a 30-second limit, after which the worker is aborted, and
            // only then disposes the timer.
            this.StopAsync(TimeSpan.FromSeconds(30)).Wait();
            this.timer.Dispose();
            this.timerCallback = null;
        }
    }
}
