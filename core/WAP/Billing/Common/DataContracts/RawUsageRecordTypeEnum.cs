namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    /// <summary>
    /// Shape of a raw usage record: aggregated over a range, a single event, or continuous over a
    /// range.
    /// </summary>
    public enum RawUsageRecordTypeEnum
    {
        TIMERANGE_AGGREGATED_USAGE,

        INDIVIDUAL_USAGE,

        TIMERANGE_CONTINUOUS_USAGE,

        // A count of uses with a duration: one cost record and one "-Count" record per record.
        CountAndDuration,

        // The names the hourly records generator uses: a per-hour rate, and a total spread over the record's minutes.
        CountInHour = TIMERANGE_CONTINUOUS_USAGE,
        LeftOver = TIMERANGE_AGGREGATED_USAGE
    }
}
