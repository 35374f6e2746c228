/*
 * Portal snapshot of usage aggregation progress. It holds named processing states with their last
 * usage id and times, per-provider status with message and details, and record counts by type.
 * Every DateTime setter here, nullable or not, passes the value through ConsiderAsUtcTime before
 * storing it, so any assigned value is kept in normalized form.
 */
using SelbeLix.WAP.Billing.Common;
using Microsoft.Portal.TypeMetadata;
using System;
using System.Collections.Generic;

namespace SelbeLix.AzureStack.Billing.Extension.DataModels
{
    [TypeMetadataModel(typeof(UsageAggregationStatusModel),
    "BillingExtension.DataModels")]
    public sealed class UsageAggregationStatusModel
    {
        public List<StateModel> States { get; set; }
        public List<ProviderUsageStatusModel> ProviderStatus { get; set; }
        public List<RecordCountDetailsModel> RecordCount { get; set; }

        private DateTime _timeStamp;
        public DateTime Timestamp
        {
            get { return _timeStamp; }
            // The constructor sets no timestamp, so an unassigned value stays default(DateTime)
            // and never passes through this setter.
            set { _timeStamp = value.ConsiderAsUtcTime(); }
        }

        public UsageAggregationStatusModel()
        {
            States = new List<StateModel>();
            ProviderStatus = new List<ProviderUsageStatusModel>();
            RecordCount = new List<RecordCountDetailsModel>();
        }
    }

    [TypeMetadataModel(typeof(StateModel),
    "BillingExtension.DataModels")]
    public sealed class StateModel
    {
        public string StateName { get; set; }
        public long LastUsageId { get; set; }
        public string LastUsageIdData { get; set; }

        private DateTime _lastProcessedTime;
        public DateTime LastProcessedTime
        {
            get { return _lastProcessedTime; }
            set { _lastProcessedTime = value.ConsiderAsUtcTime(); }
        }

        private DateTime? _lastSeenTime;
        public DateTime? LastSeenTime
        {
            get { return _lastSeenTime; }
            // The nullable value goes straight to a ConsiderAsUtcTime overload that takes
            // DateTime?; no null check is made here.
            set { _lastSeenTime = value.ConsiderAsUtcTime(); }
        }

        public StateModel() { }

        /// <summary>
        /// Chains to the empty constructor and sets only the name, so LastProcessedTime stays
        /// default(DateTime) and LastSeenTime stays null.
        /// </summary>
        public StateModel(string stateName) : this()
        {
            StateName = stateName;
        }
    }

    [TypeMetadataModel(typeof(ProviderUsageStatusModel),
    "BillingExtension.DataModels")]
    public sealed class ProviderUsageStatusModel
    {
        public string ProviderName { get; set; }
        public string Status { get; set; }
        public string Message { get; set; }
        public string Details { get; set; }

        private DateTime? lastSeenTime;
        public DateTime? LastSeenTime
        {
            get { return lastSeenTime; }
            // Same nullable normalization as StateModel.LastSeenTime, with null passed on to the
            // helper unchecked.
            set { lastSeenTime = value.ConsiderAsUtcTime(); }
        }
    }

    [TypeMetadataModel(typeof(RecordCountDetailsModel),
    "BillingExtension.DataModels")]
    public sealed class RecordCountDetailsModel
    {
        public string RecordType { get; set; }
        public int Count { get; set; }
    }
}
