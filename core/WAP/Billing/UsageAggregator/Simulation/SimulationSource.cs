/*
 * Supplies simulated usage records. The first request reads subscription ids from a file and
 * generates records for the configured time window. The records are sorted by start time and given
 * EventIds 1 to n, and later requests return batches after a given id. Loading also writes back
 * into SimulationSettings: it may set the records directory and it moves EndTime.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SelbeLix.WAP.Billing.Common.Contracts;
using System.IO;
using SelbeLix.Billing.Contracts;

namespace SelbeLix.WAP.Billing.UsageAggregator.Simulation
{
    public class SimulationSource : SimulationStateManager, IUsageRecordSource
    {

        protected bool _isUsageRecordsInitialized = false;

        protected UsageRecord[] records;

        public void InitUsageRecords()
        {
            // Loading runs once; later calls reuse the stored records array.
            if (_isUsageRecordsInitialized)
                return;

            var subs = File.ReadAllLines(SimulationSettings.SubscriptionsFilePath);
            if (string.IsNullOrEmpty(SimulationSettings.SampleUsageRecordsDir))
            {
                SimulationSettings.SampleUsageRecordsDir = Environment.CurrentDirectory;
            }
            var simulator = new BasicUsageSimulator(SimulationSettings.SampleUsageRecordsDir, null);

            var usageRecords = simulator.GetUsageRecords (SimulationSettings.StartTime, SimulationSettings.EndTime, subs);
            records = new UsageRecord[usageRecords.Count];

            // re-number events starting from 1
            int idx = 1;
            // Ids follow start order: records starting at 10:00 and 09:00 get ids 2 and 1.
            foreach (var r in usageRecords.OrderBy (rr => rr.StartTime))
            {
                records [idx - 1] = r;
                r.EventId = idx++;
            }

            // end time should be end of last event + 1 day
            SimulationSettings.EndTime = usageRecords.Max(r => r.EndTime).AddDays(1);

            // The flag is set last, so a failed load is attempted again on the next call.
            _isUsageRecordsInitialized = true;
        }

        public async Task<UsageRecordList> GetRecordsAsync(long lastId, int batchSize, bool isTest = false)
        {
            InitUsageRecords();

            var res = new UsageRecordList();
            if (lastId > records.Length)
                return res;

            // Example: with lastId 3 and batchSize 2, the batch holds events 4 and 5.
            res.AddRange(records.Where(r => r.EventId > lastId).Take(batchSize));
            
            return res;
        }

        public void Dispose()
        {
        }
    }
}
