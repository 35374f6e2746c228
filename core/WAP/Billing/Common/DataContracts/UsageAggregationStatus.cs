/*
 * A snapshot of usage aggregation progress: states, provider status and record counts. Only States
 * is created up front, and Timestamp passes through ConsiderAsUtcTime when set.
 */
using SelbeLix.WAP.Billing.Common.Contracts;
using System;
using System.Collections.Generic;

namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    public class UsageAggregationStatus
    {
        public List<State> States { get; set; }
        public List<ProviderUsageStatus> ProviderStatus { get; set; }
        public List<RecordCountDetails> RecordCount { get; set; }
        private DateTime _timeStamp;
        public DateTime Timestamp {
            get { return _timeStamp; }
            set { _timeStamp = value.ConsiderAsUtcTime(); } }

        public UsageAggregationStatus()
        {
            States = new List<State>();
        }

        /// <summary>
        /// Wraps the interface instance in a new concrete State, because States holds only that
        /// type.
        /// </summary>
        public void AddState(IState state)
        {
            States.Add(new State(state));
        }
    }
}
