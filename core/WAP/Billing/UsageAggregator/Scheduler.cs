/*
 * Each Invoke starts one background loop. The loop waits for the current delay, awaits the
 * handler, and uses the TimeSpan the handler returns as the next delay. After an exception it
 * falls back to dueTime. Cancelling the token is the only way out of the loop. Handlers poll
 * IsStopping to cut their own work short.
 */
using SelbeLix.WAP.Billing.Common;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace SelbeLix.WAP.Billing.UsageAggregator
{
    /// <summary>
    /// Runs a handler again and again on the thread pool: the first run comes dueTime after Invoke,
    /// each later run after the interval the handler returned, and after a failed run dueTime
    /// again. StopAsync ends the loop.
    /// </summary>
    public sealed class Scheduler : IDisposable
    {
        private readonly string _name;
        private readonly Func<Task<TimeSpan>> _handler;
        private readonly TimeSpan _dueTime;
        private readonly object _sync = new object();
        private CancellationTokenSource _cts;
        private Task _loop;

        public Scheduler(string name, Func<Task<TimeSpan>> handler, TimeSpan dueTime)
        {
            _name = name;
            _handler = handler;
            _dueTime = dueTime;
        }

        public bool IsStopping { get; private set; }

        public void Invoke()
        {
            lock (_sync)
            {
                // Invoke does nothing while a loop is running and no stop was requested. After a
                // stop request it starts a new loop with a new token right away, and the old loop
                // ends on its own cancelled token.
                if (_loop != null && !_loop.IsCompleted && !IsStopping)
                    return;
                IsStopping = false;
                _cts = new CancellationTokenSource();
                var token = _cts.Token;
                _loop = Task.Run(() => RunAsync(token));
            }
        }

        private async Task RunAsync(CancellationToken token)
        {
            var delay = _dueTime;
            while (!token.IsCancellationRequested)
            {
                try
                {
                    // Only the wait is cancelled. The token is not passed to the handler, so a run
                    // in progress finishes before the loop exits.
                    await Task.Delay(delay, token);
                }
                catch (OperationCanceledException)
                {
                    break;
                }

                try
                {
                    delay = await _handler();
                }
                catch (Exception e)
                {
                    Log.WriteError(_name, "Scheduler: run failed: {0}", e.ToString());
                    // A failed run does not end the loop. The next attempt comes after dueTime.
                    delay = _dueTime;
                }
            }
        }

        public async Task<bool> StopAsync(TimeSpan timeout)
        {
            Task loop;
            lock (_sync)
            {
                IsStopping = true;
                _cts?.Cancel();
                loop = _loop;
            }

            // Returns true when no loop was started or when it has already ended.
            if (loop == null || loop.IsCompleted)
                return true;
            // Task.Delay rejects very long timeouts, so TimeSpan.MaxValue means waiting for the
            // loop itself with no limit.
            if (timeout == TimeSpan.MaxValue)
            {
                await loop;
                return true;
            }

            // Returns false when the timeout elapses first. The loop keeps running even after
            // that.
            return await Task.WhenAny(loop, Task.Delay(timeout)) == loop;
        }

        /// <summary>
        /// Dispose requests a stop but does not wait for the loop to end.
        /// </summary>
        public void Dispose()
        {
            lock (_sync)
            {
                IsStopping = true;
                _cts?.Cancel();
            }
        }
    }
}
