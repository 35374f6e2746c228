using System;

namespace SelbeLix.WAP.Billing.UsageAggregator
{
    /// <summary>
    /// Number helpers of the aggregation jobs.
    /// </summary>
    internal static class NumberExtensions
    {
        /// <summary>
        /// True when two amounts differ by less than a hundredth of a cent, so rounding in earlier
        /// arithmetic does not hide an equal amount.
        /// </summary>
        public static bool IsApproximatelyEquals(this decimal value, decimal other)
        {
            return Math.Abs(value - other) < 0.0001m;
        }

        /// <summary>
        /// The whole part of a number, e.g. 2.9 days count as 2.
        /// </summary>
        public static int DoubleToInt(this double value)
        {
            return (int)Math.Floor(value);
        }

        public static decimal ToDecimal(this double value)
        {
            return Convert.ToDecimal(value);
        }
    }
}
