/*
 * Two plain date-range holders with no logic: a billing cycle period that can be flagged as the
 * current one, and a time interval tagged with a week number and a month name.
 */
using System;

namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    public class BillingCyclePeriod
    {
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }

        public bool IsCurrent { get; set; }
    }

    public class TimeInterval
    {
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }

        public int WeekNumber { get; set; }
        
        public string MonthName { get; set; }
    }
}
