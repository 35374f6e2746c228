/*
 * Query input for an overview summary by category, date range, subscription ids and month and
 * year, plus a list type that groups daily costs under a month label. By default the range covers
 * the current UTC month, with its boundaries computed by DateTimeExtensions helpers.
 */
using SelbeLix.WAP.Billing.Common;
using System;
using System.Collections.Generic;

namespace SelbeLix.AzureStack.Billing.Extension.DataModels
{
    public class OverviewSummaryInModel
    {
        public string Category { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public List<string> SubscriptionIdList { get; set; }
        public int Month { get; set; }
        public int Year { get; set; }

        /// <summary>
        /// Month and Year are not set here and stay at zero.
        /// </summary>
        public OverviewSummaryInModel()
        {
            Category = string.Empty;
            StartDate = DateTimeExtensions.GetDateTimeAtThisMonth(DateTime.UtcNow);
            // Derived from StartDate, so StartDate must be assigned before this line.
            EndDate = DateTimeExtensions.GetDateTimeAtMidNight(StartDate.GetDateTimeForLastDayInThisMonth());
            SubscriptionIdList = new List<string>();
        }
    }

    public class DailyCostModelList
    {
        public string Month { get; set; }
        public List<DailyCostModel> DailyCostList { get; set; }
    }
}
