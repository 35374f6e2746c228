/*
 * Turns backup restore points into output records tied to a subscription, and turns schedule input
 * into a typed job-schedule command. The two restore-point mappers share one field mapping and
 * differ only in the shape of the result: a list or a single object. Both check the job name
 * against the subscription before copying any field. BackupScheduleUpdater parses the time and
 * frequency, then uses ParseEnum for the day fields that only weekly and monthly schedules need.
 */
using SelbeLix.WAP.VConnect.Api.Backups.Objects;
using SelbeLix.WAP.VConnect.Api.Backups.ScriptCommands;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.Backups;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.DataContracts;
using System;
using System.Collections.Generic;
using System.Web;

namespace SelbeLix.WAP.VConnect.Api.Service.Misc
{
    public class BackupRestorePointsMapper
    {
        /// <summary>
        /// Returns a list with zero or one element: an empty list, not null, when the job name
        /// fails the subscription check.
        /// </summary>
        public static List<BackupRestorePointOut> Map(BackupJobRestorePoint rp, string subscriptionId)
        {
            var p = rp;
            if (!BackupJobFormats.IsJobNameValid(p.JobName, subscriptionId))
            {
                return new List<BackupRestorePointOut>();
            }
            else
            {
                // JobName gets the short name derived from the full name, while JobFullName keeps
                // the raw value.
                var jobName = BackupJobFormats.GetJobNameFromJobFullNameParts(p.JobName);
                var vmPlatform = BackupJobDetailsMapper.GetVMPlatform(p.BackupPlatform);

                return new List<BackupRestorePointOut>() { new BackupRestorePointOut
                {
                    // Ids are turned into strings, and CreationTime is turned into UTC through
                    // LocalTimeToUtcTime.
                    Id = p.Id.ToString(),
                    VirtualMachine = p.VirtualMachine,
                    VMPlatform = vmPlatform,
                    BackupConnectionId = p.BackupConnectionId,
                    JobFullName = p.JobName,
                    JobName = jobName,
                    JobId = p.JobId.ToString(),
                    SubscriptionId = subscriptionId,
                    CreationTimeUtc = p.CreationTime.LocalTimeToUtcTime(),
                    ApproxSize = p.ApproxSize,
                    EffectiveMemoryMb = p.EffectiveMemoryMb,
                    Name = p.Name,
                    State = p.State,
                    Type = p.Type
                }
                };
            }

        }
        /// <summary>
        /// Uses the same mapping as Map, but a rejected restore point gives a default-constructed
        /// object with no fields set rather than null or an empty result.
        /// </summary>
        public static BackupRestorePointOut MapOne(BackupJobRestorePoint rp, string subscriptionId)
        {
            var p = rp;
            if (!BackupJobFormats.IsJobNameValid(p.JobName, subscriptionId))
            {
                return new BackupRestorePointOut();
            }
            else
            {
                var jobName = BackupJobFormats.GetJobNameFromJobFullNameParts(p.JobName);
                var vmPlatform = BackupJobDetailsMapper.GetVMPlatform(p.BackupPlatform);

                return new BackupRestorePointOut
                {
                    Id = p.Id.ToString(),
                    VirtualMachine = p.VirtualMachine,
                    VMPlatform = vmPlatform,
                    BackupConnectionId = p.BackupConnectionId,
                    JobFullName = p.JobName,
                    JobName = jobName,
                    JobId = p.JobId.ToString(),
                    SubscriptionId = subscriptionId,
                    CreationTimeUtc = p.CreationTime.LocalTimeToUtcTime(),
                    ApproxSize = p.ApproxSize,
                    EffectiveMemoryMb = p.EffectiveMemoryMb,
                    Name = p.Name,
                    State = p.State,
                    Type = p.Type
                };
            }
        }
    }
    public class BackupScheduleUpdater
    {
        public static SetBackupJobScheduleBase CreateCommand(string jobFullName, string jobId, AbstractBackupScheduleIn input)
        {
            SetBackupJobScheduleBase command;
            bool backupNow = input.RunBackupNow;
            // Lowercasing lets "Daily", "WEEKLY" and so on match the cases below; a null frequency
            // throws NullReferenceException here instead of SelbeLixOpError.
            var cycle = input.SchedulingFrequency.ToLower();
            // ScheduleTime is read as "hour:minute": "14:30" gives a TimeSpan of 14:30:00, and any
            // text after a second colon is ignored. A value with no colon throws
            // IndexOutOfRangeException, and non-numeric parts throw FormatException.
            var timeComponents = input.ScheduleTime.Split(':');
            int hour = int.Parse(timeComponents[0]);
            int minute = int.Parse(timeComponents[1]);
            TimeSpan scheduleTime = new TimeSpan(hour, minute, 0);
            int retentionCylces = input.RetentionPoints;

            // The daily command uses only time and retention, weekly adds a day of week, and
            // monthly also adds the week of the month.
            switch (cycle)
            {
                case "daily":
                    DailyScheduleOptions dailyOptions = new DailyScheduleOptions
                    {
                        RetentionCycles = retentionCylces,
                        ScheduledAt = scheduleTime
                    };
                    command = new SetBackupJobScheduleDaily(jobFullName, jobId, dailyOptions, backupNow);
                    break;
                case "weekly":
                    WeeklyScheduleOptions weeklyOptions = new WeeklyScheduleOptions
                    {
                        RetentionCycles = retentionCylces,
                        ScheduledAt = scheduleTime,
                        Day = ParseEnum<DayOfWeek>(input.DayOfWeek, "Schedule day of week")
                    };

                    command = new SetBackupJobScheduleWeekly(jobFullName, jobId, weeklyOptions, backupNow);
                    break;
                case "monthly":
                    MonthlyScheduleOptions monthlyOptions = new MonthlyScheduleOptions
                    {
                        RetentionCycles = retentionCylces,
                        ScheduledAt = scheduleTime,
                        Day = ParseEnum<DayOfWeek>(input.DayOfWeek, "Schedule day of week"),
                        NumberInMonth = ParseEnum<WeekOfMonth>(input.WeekOfMonth, "Schedule week of month")
                    };

                    command = new SetBackupJobScheduleMonthly(jobFullName, jobId, monthlyOptions, backupNow);
                    break;
                default:
                    // The message shows the lowercased frequency, not the text the caller sent.
                    throw new SelbeLixOpError("Unexpected cycle of " + cycle);
            }

            return command;
        }
        /// <summary>
        /// Enum.TryParse matches member names case-sensitively and also accepts numeric text. Null,
        /// empty or unmatched input throws SelbeLixOpError, for example "Unexpected Schedule day of
        /// week of 'Funday'".
        /// </summary>
        public static T ParseEnum<T>(string input, string desc) where T : struct
        {
            T opt;
            bool b = Enum.TryParse<T>(input, out opt);
            if (!b)
                throw new SelbeLixOpError(string.Format("Unexpected {0} of '{1}'", desc, input));
            return opt;
        }
    }
}
