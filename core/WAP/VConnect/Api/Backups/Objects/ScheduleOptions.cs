/*
 * Schedule settings that write themselves into a script parameter dictionary: the base adds hour,
 * minute and retention cycles, and the weekly and monthly variants call the base first and then
 * add their day fields. The daily variant adds nothing of its own.
 */
using System;
using System.Collections.Generic;

namespace SelbeLix.WAP.VConnect.Api.Backups.Objects
{
    public class ScheduleOptions
    {
        public TimeSpan ScheduledAt { get; set; }
        public int RetentionCycles { get; set; }

        /// <summary>
        /// Uses Dictionary.Add, so a key already present throws; call once per dictionary. Example:
        /// ScheduledAt 1.02:30 gives ScheduleHour 2 and ScheduleMinute 30, the day part being
        /// dropped.
        /// </summary>
        public virtual void UpdateScriptParams(Dictionary<string, string> scriptParams)
        {
            scriptParams.Add("ScheduleHour", this.ScheduledAt.Hours.ToString());
            scriptParams.Add("ScheduleMinute", this.ScheduledAt.Minutes.ToString());
            scriptParams.Add("RetentionCycles", this.RetentionCycles.ToString());
        }
    }

    public class DailyScheduleOptions : ScheduleOptions
    { }

    public class WeeklyScheduleOptions : ScheduleOptions
    {
        public DayOfWeek Day { get; set; }

        public override void UpdateScriptParams(Dictionary<string, string> scriptParams)
        {
            base.UpdateScriptParams(scriptParams);

            // The value carries its own single quotes, e.g. 'Friday'.
            scriptParams.Add("Days", "'" + this.Day.ToString() + "'");
        }
    }

    public class MonthlyScheduleOptions : ScheduleOptions
    {
        public WeekOfMonth NumberInMonth { get; set; }
        public DayOfWeek Day { get; set; }
        
        public override void UpdateScriptParams(Dictionary<string, string> scriptParams)
        {
            base.UpdateScriptParams(scriptParams);

            scriptParams.Add("NumberInMonth", "'" + this.NumberInMonth.ToString() + "'");
            scriptParams.Add("Days", "'" + this.Day.ToString() + "'");
        }
    }
}
