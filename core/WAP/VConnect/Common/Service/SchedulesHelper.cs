/*
 * Builds fixed lists of key/value pairs for schedule pickers: 96 quarter-hour times of day, the
 * day-of-week names and the week-of-month names. Each list is built once in a static field
 * initializer and shared by all callers.
 */
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.Backups;
using System;
using System.Collections.Generic;

namespace SelbeLix.WAP.VConnect.Common.Service
{
    public class SchedulesHelper
    {
        public static readonly List<KeyValuePair> Times = InitializeTimes();

        public static readonly List<KeyValuePair> DaysOfWeek = InitializeDaysOfWeek();

        public static readonly List<KeyValuePair> WeeksOfMonth = InitializeWeeksOfMonth();

        private static List<KeyValuePair> InitializeTimes()
        {
            List<KeyValuePair> retList = new List<KeyValuePair>();
            // Outer loop picks AM (i=1) or PM (i=2), middle loop the hour 0–11, inner loop the
            // quarter, giving 2×12×4 = 96 entries in time order.
            for (int i = 1; i <= 2; i++)
            {
                for (int j = 0; j < 12; j++)
                {
                    for (int k = 0; k < 4; k += 1)
                    {
                        var hourValue = j + (i == 1 ? 0 : 12);
                        // The key is a 24-hour time, e.g. i=2, j=3, k=2 gives "15:30".
                        var key = String.Format("{0:00}:{1:00}", hourValue, 15 * k);
                        // The label keeps the 0–11 hour with a suffix, so the same case shows
                        // "03:30 PM".
                        var value = String.Format("{0:00}:{1:00} {2}", j, 15 * k, (i == 1 ? "AM" : "PM"));
                        retList.Add(new KeyValuePair(key, value));
                    }
                }
            }
            return retList;
        }

        private static List<KeyValuePair> InitializeDaysOfWeek()
        {
            List<KeyValuePair> retList = new List<KeyValuePair>();
            // Key and label are both the enum name, ordered by underlying value.
            foreach (var day in Enum.GetNames(typeof(DayOfWeek)))
            {
                retList.Add(new KeyValuePair(day, day));
            }
            return retList;
        }

        private static List<KeyValuePair> InitializeWeeksOfMonth()
        {
            List<KeyValuePair> retList = new List<KeyValuePair>();
            foreach (var day in Enum.GetNames(typeof(Api.Backups.Objects.WeekOfMonth)))
            {
                retList.Add(new KeyValuePair(day, day));
            }
            return retList;
        }
    }
}
