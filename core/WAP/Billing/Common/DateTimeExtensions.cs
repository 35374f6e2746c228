/*
 * Static extension helpers for billing code that snap dates to hour, day and month boundaries,
 * compare them, convert their Kind, and pick the earlier or later of nullable values. Most
 * boundary helpers build a new DateTime from the year, month, day and hour parts, so the result
 * has Kind Unspecified whatever the input had. The comparison helpers reuse the boundary helpers.
 * The nullable helpers share one rule: a null value is skipped, not treated as the earliest.
 */
namespace SelbeLix.WAP.Billing.Common
{
    using System;

    public static class DateTimeExtensions
    {
        public static int GetDaysInMonth(this DateTime dateTime)
        {
            return DateTime.DaysInMonth(dateTime.Year, dateTime.Month);
        }

        /// <summary>
        /// Multiplies the day count by 24, so a 30-day month gives 720 and a 31-day month gives
        /// 744.
        /// </summary>
        public static int GetHoursInMonth(this DateTime dateTime)
        {
            return 24 * (dateTime.GetDaysInMonth());
        }

        public static DateTime GetDateTimeAtThisHour(this DateTime dateTime)
        {
            // Drops minutes, seconds and sub-second ticks, so 10:42:37 becomes 10:00:00.
            return new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, 0, 0);
        }

        public static DateTime GetDateTimeAtMidNight(this DateTime dateTime)
        {
            return new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, 0, 0, 0);
        }

        public static DateTime GetDateTimeAtEndOfDay(this DateTime dateTime)
        {
            // The result is whole seconds, so any fraction of the last second is not covered.
            return new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, 23, 59, 59);
        }

        public static DateTime GetDateTimeAtThisMonth(this DateTime dateTime)
        {
            return new DateTime(dateTime.Year, dateTime.Month, 1);
        }

        /// <summary>
        /// The day is the month's own length, so a 28-day month gives day 28.
        /// </summary>
        public static DateTime GetDateTimeForLastDayInThisMonth(this DateTime dateTime)
        {
            return new DateTime(dateTime.Year, dateTime.Month, DateTime.DaysInMonth(dateTime.Year, dateTime.Month));
        }

        public static DateTime GetDateTimeAtNextHour(this DateTime dateTime)
        {
            // Keeps the minutes and seconds, so 10:42 gives 11:42 and does not snap to 11:00.
            return dateTime + TimeSpan.FromHours(1);
        }

        public static bool IsOfSameMonth(this DateTime dateTime, DateTime other)
        {
            return dateTime.GetDateTimeAtThisMonth() == other.GetDateTimeAtThisMonth();
        }

        public static bool IsOfSameDay(this DateTime dateTime, DateTime other)
        {
            return dateTime.GetDateTimeAtMidNight() == other.GetDateTimeAtMidNight();
        }

        /// <summary>
        /// Used to trim the data time to eact hh:mm
        /// </summary>
        public static DateTime Trim(this DateTime date, long roundTicks)
        {
            // Subtracts the remainder of the tick count, so with roundTicks set to
            // TimeSpan.TicksPerMinute the time 10:42:37.5 becomes 10:42:00; a roundTicks of zero
            // throws DivideByZeroException.
            return new DateTime(date.Ticks - (date.Ticks % roundTicks));
        }

        public static DateTime Trim(this DateTime? date, long roundTicks)
        {
            var sqlMinValue = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
            // A null input becomes SqlDateTime.MinValue, the lowest date SQL Server's datetime
            // type can hold, before it is rounded down.
            var input = date.HasValue ? date.Value : sqlMinValue;
            return new DateTime(input.Ticks - (input.Ticks % roundTicks));
        }

        public static DateTime? LocalTimeToUtcTime(this DateTime? datetime)
        {
            return datetime.HasValue ? (DateTime?)LocalTimeToUtcTime(datetime.Value) : null;
        }

        public static DateTime LocalTimeToUtcTime(this DateTime datetime)
        {
            // Relabels the value as Local first so the conversion always uses this machine's time
            // zone, even if the input was already marked Utc.
            return TimeZoneInfo.ConvertTimeToUtc(DateTime.SpecifyKind(datetime, DateTimeKind.Local));
        }

        public static DateTime? ConsiderAsUtcTime(this DateTime? datetime)
        {
            return datetime.HasValue ? (DateTime?)ConsiderAsUtcTime(datetime.Value) : null;
        }

        public static DateTime ConsiderAsUtcTime(this DateTime datetime)
        {
            // Only changes the Kind flag; the clock reading is not shifted.
            return DateTime.SpecifyKind(datetime, DateTimeKind.Utc);
        }

        public static DateTime UtcToUITime(this DateTime datetime)
        {
            return datetime;
        }

        public static DateTime? AdjustDateTimeForUI(this DateTime x)
        {
            // Both the .NET minimum and the SQL Server minimum are treated as "no date" and become
            // null.
            return x == DateTime.MinValue || x == System.Data.SqlTypes.SqlDateTime.MinValue.Value ? (DateTime?)null : x;
        }

        public static DateTime GetExpiry(long expiresIn)
        {
            return DateTime.UtcNow.AddSeconds(expiresIn);
        }

        public static DateTime Min(this DateTime x, DateTime y)
        {
            return x <= y ? x : y;
        }

        public static DateTime? Min(this DateTime? x, DateTime? y)
        {
            // A lifted comparison with a null operand is false, so if either argument is null, y
            // is returned.
            return x <= y ? x : y;
        }

        public static DateTime? MinButNotNull(this DateTime? x, DateTime? y)
        {
            // Skips a null operand and returns null only when both are null.
            return x == null ? y : y == null ? x : x <= y ? x : y;
        }

        public static DateTime? EarliestDate(this DateTime? x, DateTime? y, DateTime? z)
        {
            // Nulls are skipped by handing the remaining pair to MinButNotNull; only when all
            // three are non-null is the smallest picked directly.
            return x == null ? MinButNotNull(y, z) : y == null ? MinButNotNull(x, z) : z == null ? MinButNotNull(x, y) : x <= y && x <= z ? x : y <= z ? y : z;
        }

        public static DateTime Max(this DateTime x, DateTime y)
        {
            return x > y ? x : y;
        }

        public static DateTime? Max(this DateTime? x, DateTime? y)
        {
            // If either argument is null the comparison is false, so y is returned.
            return x > y ? x : y;
        }

        public static DateTime ToDateTime(this string dateTime)
        {
            return Convert.ToDateTime(dateTime);
        }
    }
}
