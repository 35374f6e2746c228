/*
 * Keeps one Stopwatch per step name, so the time for a step adds up over any number of Start/Stop
 * pairs. GetLog reports each name's total, and ResetAll sets every total to zero but keeps the
 * names. The dictionary is read and written with no lock.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace SelbeLix.WAP.Billing.UsageAggregator
{
    /// <summary>
    /// Named stopwatches that add up the time spent in each step of a run.
    /// </summary>
    public class Stopwatches
    {
        private readonly Dictionary<string, Stopwatch> _watches = new Dictionary<string, Stopwatch>();

        public void Start(string name)
        {
            Stopwatch watch;
            // The first Start for a name creates its watch and later Starts resume it. For
            // example, pairs of 2 s and 3 s under one name log 00:00:05.
            if (!_watches.TryGetValue(name, out watch))
            {
                watch = new Stopwatch();
                _watches[name] = watch;
            }
            watch.Start();
        }

        public void Stop(string name)
        {
            Stopwatch watch;
            // Stopping a name that was never started does nothing.
            if (_watches.TryGetValue(name, out watch))
                watch.Stop();
        }

        public void ResetAll()
        {
            foreach (var watch in _watches.Values)
                watch.Reset();
        }

        public IEnumerable<string> GetLog()
        {
            // ToList takes a snapshot, so later timing doesn't change a log already returned. A
            // watch that is still running shows its elapsed time so far.
            return _watches.Select(w => string.Format("{0}: {1}", w.Key, w.Value.Elapsed)).ToList();
        }
    }
}
