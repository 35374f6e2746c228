using SelbeLix.WAP.Billing.Common.Contracts;
using System;
using System.Data.SqlTypes;

namespace SelbeLix.WAP.Billing.Common.DataContracts
{

    /// <summary>
    /// Usage-processing progress; both times are stored marked as UTC whatever Kind they arrive
    /// with.
    /// </summary>
    public class State : IState
    {
        private DateTime _lastProcessedTime;
        private DateTime? _lastSeenTime;

        public string StateName { get; set; }
        public Int64 LastUsageId { get; set; }
        public string LastUsageIdData { get; set; }

        /// <summary>
        /// Gets or sets the time until which records have been processed (exclusive)
        /// Processed means that values have been aggregated and written to hourly tables
        /// </summary>
        public DateTime LastProcessedTime
        {
            get { return _lastProcessedTime; }
            // Normalised on every set, so values read back from storage or mapping also count as
            // UTC.
            set { _lastProcessedTime = value.ConsiderAsUtcTime(); }
        }

        /// <summary>
        /// Gets or sets the time until which records have been seen (exclusive)
        /// Seen means that records have been read from Hourly Records and Incomplete Records
        /// </summary>
        public DateTime? LastSeenTime
        {
            get { return _lastSeenTime; }
            set { _lastSeenTime = value.ConsiderAsUtcTime(); }
        }

        public State()
        {
            // Starts at the SQL minimum date rather than DateTime.MinValue, which a SQL datetime
            // column cannot hold.
            LastProcessedTime = SqlDateTime.MinValue.Value;
        }

        public State(string stateName)
            : this()
        {
            StateName = stateName;
        }

        public State(IState state)
            : this()
        {
            // Runs after the default constructor, so a mapped LastProcessedTime replaces the SQL
            // minimum start value.
            DataMapper.Map(state, this);
        }
    }
}
