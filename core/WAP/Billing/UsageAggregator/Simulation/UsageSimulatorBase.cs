/*
 * Abstract base for simulators that produce usage records for given subscriptions within a
 * start-to-end time window.
 */
using SelbeLix.Billing.Contracts;
using System;
using System.Collections.Generic;

namespace SelbeLix.WAP.Billing.UsageAggregator.Simulation
{
    public abstract class UsageSimulatorBase
    {   
        public abstract UsageRecordList GetUsageRecords(DateTime start, DateTime end, ICollection<string> subscriptions);
    }
}
