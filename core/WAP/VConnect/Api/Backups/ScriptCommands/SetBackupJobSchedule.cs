/*
 * Commands that set a backup job's schedule. The abstract base stores the job name, optional id,
 * start flag and schedule options; when asked for script parameters it takes the base set and lets
 * the options append their own keys. The daily, weekly and monthly subclasses only fix which
 * options type each constructor accepts.
 */
using SelbeLix.WAP.VConnect.Api.Backups.Objects;

namespace SelbeLix.WAP.VConnect.Api.Backups.ScriptCommands
{
    public abstract class SetBackupJobScheduleBase : BackupCommandBase
    {
        public string JobName { get; set; }
        public string JobId { get; set; }
        public bool IsStartJob { get; set; }
        /// <summary>
        /// GetScriptParams calls this without a null check, so it must be set before parameters are
        /// built.
        /// </summary>
        protected internal ScheduleOptions ScheduleOptions { get; set; }

        protected SetBackupJobScheduleBase(string jobName, ScheduleOptions scheduleOptions, bool isStartJob)
        {
            this.JobName = jobName;
            this.ScheduleOptions = scheduleOptions;
            this.IsStartJob = isStartJob;
        }

        protected SetBackupJobScheduleBase(string jobName, string jobId, ScheduleOptions scheduleOptions, bool isStartJob)
        {
            this.JobName = jobName;
            this.JobId = jobId;
            this.ScheduleOptions = scheduleOptions;
            this.IsStartJob = isStartJob;
        }

        /// <summary>
        /// Base parameters come first, then the schedule keys are appended with Add, so any key the
        /// base already produced would throw. Example: weekly at 02:30, 7 cycles, Friday adds
        /// ScheduleHour 2, ScheduleMinute 30, RetentionCycles 7 and Days 'Friday'.
        /// </summary>
        protected override System.Collections.Generic.Dictionary<string, string> GetScriptParams()
        {
            System.Collections.Generic.Dictionary<string, string> scriptParams = base.GetScriptParams();
            this.ScheduleOptions.UpdateScriptParams(scriptParams);
            return scriptParams;
        }
    }

    /// <summary>
    /// Accepts only DailyScheduleOptions, which add just the hour, minute and retention keys.
    /// </summary>
    public class SetBackupJobScheduleDaily : SetBackupJobScheduleBase
    {
        public SetBackupJobScheduleDaily(string jobName, DailyScheduleOptions scheduleOptions, bool isStartJob)
            : base(jobName, scheduleOptions, isStartJob)
        {
        }

        public SetBackupJobScheduleDaily(string jobName, string jobId, DailyScheduleOptions scheduleOptions, bool isStartJob)
            : base(jobName, jobId, scheduleOptions, isStartJob)
        {
        }
    }

    public class SetBackupJobScheduleWeekly : SetBackupJobScheduleBase
    {
        public SetBackupJobScheduleWeekly(string jobName, WeeklyScheduleOptions scheduleOptions, bool isStartJob)
            : base(jobName, scheduleOptions, isStartJob)
        {
        }

        public SetBackupJobScheduleWeekly(string jobName, string jobId, WeeklyScheduleOptions scheduleOptions, bool isStartJob)
            : base(jobName, jobId, scheduleOptions, isStartJob)
        {
        }
    }

    public class SetBackupJobScheduleMonthly : SetBackupJobScheduleBase
    {
        public SetBackupJobScheduleMonthly(string jobName, MonthlyScheduleOptions scheduleOptions, bool isStartJob)
            : base(jobName, scheduleOptions, isStartJob)
        {
        }

        public SetBackupJobScheduleMonthly(string jobName, string jobId, MonthlyScheduleOptions scheduleOptions, bool isStartJob)
            : base(jobName, jobId, scheduleOptions, isStartJob)
        {
        }
    }
}
