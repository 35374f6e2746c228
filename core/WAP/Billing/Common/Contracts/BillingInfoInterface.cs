/*
 * Declares the billing data contracts: billing events on a subscription's resources, stored
 * billing history, and usage records at hourly, daily and monthly grain, plus a monthly resource
 * summary. Each of these carries units, billable units, costs and processing flags. The hourly,
 * daily and monthly records extend one shared record and add only a few fields each. A usage
 * processor result exposes the hourly records it holds.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;
using SelbeLix.WAP.Billing.Common.DataContracts;
using Newtonsoft.Json.Linq;

namespace SelbeLix.WAP.Billing.Common.Contracts
{
    #region Interfaces

    /// <summary>
    /// The event type, status and custom properties each appear twice, as a typed value and as a
    /// string or JSON form. ProcessedTime is nullable, so an unprocessed event can have none.
    /// </summary>
    public interface IBillingEventData
    {
        long EventId { get; set; }
        string SubscriptionId { get; set; }
        string ProviderName { get; set; }
        string ResourceType { get; set; }
        BillingEventType EventType { get; set; }
        string EventTypeString { get; set; }
        string ResourceId { get; set; }
        BillingEventStatus Status { get; set; }
        string StatusString { get; set; }
        IDictionary<string, string> CustomProperties { get; set; }
        string CustomPropertiesJson { get; set; }
        string CreatedBy { get; set; }
        DateTime CreatedTime { get; set; }
        DateTime? ProcessedTime { get; set; }
        string ProcessedBy { get; set; }
        string Notes { get; set; }
    }

    /// <summary>
    /// Holds a BillingUsageSummaryListOut both as an object and as JSON, for the span from
    /// StartTime to EndTime.
    /// </summary>
    public interface IBillingHistoryData
    {
        int Id { get; set; }
        BillingUsageSummaryListOut BillingHistory { get; set; }
        string BillingHistoryJson { get; set; }
        DateTime StartTime { get; set; }
        DateTime EndTime { get; set; }
        DateTime CreatedTime { get; set; }
        DateTime UpdatedTime { get; set; }
    }

    /// <summary>
    /// Count, Units and BillableUnits are doubles here, while every cost and MarkupPercent is a
    /// decimal.
    /// </summary>
    public interface IBillingMonthlyResourceSummary
    {
        long Id { get; set; }
        string SubscriptionId { get; set; }
        string ProviderName { get; set; }
        string ServiceType { get; set; }
        string MeteredResourceName { get; set; }
        string MeteredResourceDisplayName { get; set; }
        long MeteredResourcePricingDataId { get; set; }
        double Count { get; set; }
        double Units { get; set; }
        double BillableUnits { get; set; }
        decimal BillableCost { get; set; }
        decimal UsageCost { get; set; }
        bool IsMinimumMonthlyFeeApplied { get; set; }
        decimal Cost { get; set; }
        DateTime StartTime { get; set; }
        DateTime EndTime { get; set; }
        DateTime CreatedTime { get; set; }
        bool IsProcessed { get; set; }
        bool IsError { get; set; }
        string ErrorText { get; set; }
        DateTime ProcessedTime { get; set; }
        [SuppressMessage("Microsoft.Design", "CA1819:PropertiesShouldNotReturnArrays", Justification = "EntityFramework requirement")]
        byte[] RowVersion { get; set; }
        string PricingProfileHierarchy { get; set; }
        decimal MarkupPercent { get; set; }
    }

    /// <summary>
    /// This is the shared usage record. Count is an int here, while the monthly summary uses a
    /// double, and PropertiesJson is the string form of the Properties dictionary.
    /// </summary>
    public interface IBillingRecord
    {
        long Id { get; set; }
        string SubscriptionId { get; set; }
        string ProviderName { get; set; }
        string ServiceType { get; set; }
        string ResourceId { get; set; }
        string MeteredResourceName { get; set; }
        long MeteredResourcePricingDataId { get; set; }
        IDictionary<string, string> Properties { get; set; }
        string PropertiesJson { get; set; }
        int Count { get; set; }
        double Units { get; set; }
        decimal Cost { get; set; }
        double BillableUnits { get; set; }
        decimal BillableCost { get; set; }
        DateTime StartTime { get; set; }
        DateTime EndTime { get; set; }
        DateTime CreatedTime { get; set; }
        bool IsProcessed { get; set; }
        bool IsError { get; set; }
        string ErrorText { get; set; }
        string PricingProfileHierarchy { get; set; }
        decimal MarkupPercent { get; set; }
    }



    /// <summary>
    /// Adds only a display name for the metered resource.
    /// </summary>
    public interface IBillingDailyRecord : IBillingRecord
    {
        string MeteredResourceDisplayName { get; set; }
    }
    /// <summary>
    /// Adds a nullable usage event id, the usage source as a string, aggregated units, and two
    /// separate properties, IsReadyForProcessing and IsNotReadyForProcessing.
    /// </summary>
    public interface IBillingHourlyRecord : IBillingRecord
    {
        Nullable<long> UsageEventId { get; set; }
        string UsageSourceString { get; set; }
        double AggregatedUnits { get; set; }
        Boolean IsReadyForProcessing { get; set; }
        Boolean IsNotReadyForProcessing { get; set; }
    }
    /// <summary>
    /// Adds UsageCost next to the inherited Cost, and a flag for whether the minimum monthly fee
    /// was applied.
    /// </summary>
    public interface IBillingMonthlyRecord : IBillingRecord
    {
        decimal UsageCost { get; set; }
        bool IsMinimumMonthlyFeeApplied { get; set; }
    }


    /// <summary>
    /// The property is get-only but returns a mutable List, so callers can change its contents but
    /// cannot replace the list.
    /// </summary>
    public interface IBillingUsageProcessorResult
    {
        List<IBillingHourlyRecord> HourlyRecords { get; }
    }
    #endregion
}
