/*
 * Date span with a start and an end that can count its days inclusively and test overlap with
 * another span.
 */
namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    using System;

    public class Period
    {
        public DateTime StartDate { get; private set; }

        public DateTime EndDate { get; private set; }

        public Period(DateTime startDate, DateTime endDate)
        {
            if (startDate > endDate)
                throw new Exception("Invalid range edges.");

            this.StartDate = startDate;
            this.EndDate = endDate;
        }

        public Period(DateTimeRange range)
        {
            this.StartDate = range.Start;
            this.EndDate = range.End;
        }

        public int GetTotalDays()
        {
            // Counts calendar days with both ends included, when GetDateTimeAtMidNight truncates
            // to the day: the same day gives 1, and the 3rd to the 5th gives 3.
            TimeSpan totalTimeSpan = this.EndDate.GetDateTimeAtMidNight().AddDays(1) - this.StartDate.GetDateTimeAtMidNight();
            return (int) totalTimeSpan.TotalDays;
        }

        /// <summary>
        /// Treats both ends as included, so spans that touch at a single instant count as
        /// overlapping.
        /// </summary>
        public bool Overlaps(Period applicablePeriod)
        {
            return this.StartDate <= applicablePeriod.EndDate && this.EndDate >= applicablePeriod.StartDate;
        }
    }
}
