/*
 * Converts backup job records from two sources into BackupScheduleOut objects for one
 * subscription. MapOne and Map take a BackupJobDetail and derive status, frequency, start time and
 * day fields from its Daily and Monthly schedule settings, with Daily checked before Monthly.
 * MapOneCommvault takes Commvault subclient properties, fetches that subclient's latest job
 * through the client with a blocking call, and fills a smaller set of fields from both. Both paths
 * drop jobs whose name does not match the subscription. The WeekOfMonth and DayOfWeek tables turn
 * numeric Commvault schedule intervals back into names for the Commvault helper methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.Backups;
using SelbeLix.WAP.VConnect.Api.Backups.Objects;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using SelbeLix.WAP.VConnect.DataContracts.Backups;
using SelbeLix.WAP.VConnect.DataContracts.Backups.Commvault.JsonResponses;
using SelbeLix.WAP.VConnect.Platforms.Commvault;
using SelbeLix.WAP.Common;

namespace SelbeLix.WAP.VConnect.Api.Service.Misc
{
    public class BackupJobDetailsMapper
    {
        /// <summary>
        /// Name-to-number tables filled by the constructor; the Commvault helpers search them by
        /// value, so each number must appear only once.
        /// </summary>
        public Dictionary<string, int> WeekOfMonth = new Dictionary<string, int>();
        public Dictionary<string, int> DayOfWeek = new Dictionary<string, int>();

        public BackupJobDetailsMapper()
        {
            WeekOfMonth.Add("First", 1);
            WeekOfMonth.Add("Second", 2);
            WeekOfMonth.Add("Third", 3);
            WeekOfMonth.Add("Fourth", 4);
            // "Last" takes 5, the slot after the fourth week.
            WeekOfMonth.Add("Last", 5);

            // Numbering starts at Sunday = 1, so Saturday = 7.
            DayOfWeek.Add("Sunday", 1);
            DayOfWeek.Add("Monday", 2);
            DayOfWeek.Add("Tuesday", 3);
            DayOfWeek.Add("Wednesday", 4);
            DayOfWeek.Add("Thursday", 5);
            DayOfWeek.Add("Friday", 6);
            DayOfWeek.Add("Saturday", 7);
        }

        public BackupScheduleOut MapOne(BackupJobDetail bjd, string subscriptionId)
        {
            // ignore jobs which are not belong to this subscription
            if (!BackupJobFormats.IsJobNameValid(bjd.Name, subscriptionId))
                return null;

            // Name comes from the third element returned by GetJobNameParts, while FullName keeps
            // the whole job name.
            var jobNameParts = BackupJobFormats.GetJobNameParts(bjd.Name);
            string vmPlatform = GetVMPlatform(bjd.BackupPlatform);

            return new BackupScheduleOut
                       {
                           Id = bjd.Id.ToString(),
                           Name = jobNameParts[2],
                           FullName = bjd.Name,
                           SubscriptionId = subscriptionId,
                           VMPlatform = vmPlatform,
                           Type = bjd.JobType,
                           Status = GetJobStatus(bjd),
                           LastRun = bjd.LastResult,
                           NextRunTime = bjd.NextRun,
                           RetentionPoints = bjd.RetainCycles,
                           ScheduleFreq = GetFrequency(bjd),
                           ScheduleTime = GetStartTime(bjd),
                           ScheduleDayDesc = GetDayDesc(bjd),
                           ScheduleDayOfWeek = GetDayOfWeek(bjd),
                           ScheduleWeekOfMonth = GetWeekOfMonth(bjd),
                           BackupConnectionId = bjd.BackupConnectionId,
                           Details = new BackupScheduleDetailsOut()
                                         {
                                             VirtualMachines = new List<BackupVirtualMachineOut>(),
                                             BackupSessions = new List<BackupSessionOut>()
                                         }
                       };
        }

        public BackupScheduleOut MapOneCommvault(CommvaultClient commvaultClient, CommvaultSubClientProperties subClientProp, string subscriptionId)
        {
            // ignore jobs which are not belong to this subscription
            if (!BackupJobFormats.IsJobNameValid(subClientProp.SubClientEntity.SubClientName, subscriptionId))
                return null;
            
            var jobNameParts = BackupJobFormats.GetJobNameParts(subClientProp.SubClientEntity.SubClientName);

            // Makes a remote, blocking request for every subclient that is mapped.
            Job job = GetLastJob(commvaultClient, subClientProp);

            // Id, Type, NextRunTime and the schedule fields are left at their defaults on this
            // path.
            return new BackupScheduleOut
            {
                Name = jobNameParts[2],
                FullName = subClientProp.SubClientEntity.SubClientName,
                VMPlatform = subClientProp.SubClientEntity.InstanceName,
                Status = GetCommvaultJobStatus(subClientProp.CommonProperties, job),
                LastRun = GetLastRun(job, subClientProp),
                SubscriptionId = subscriptionId,
                Details = new BackupScheduleDetailsOut()
                {
                    VirtualMachines = new List<BackupVirtualMachineOut>(),
                    BackupSessions = new List<BackupSessionOut>()
                }
            };
        }

        public string GetCommvaultJobStatus(CommvaultSubClientCommonProp subClientCommonProp, Job job)
        {
            // A disabled backup wins over everything else, even if a job is running.
            if (subClientCommonProp.EnableBackup == false)
            {
                return "Inactive";
            }
            
            // A non-zero next backup time counts as scheduled; a running latest job then reports
            // "Running", otherwise "Active". A zero value gives "NotScheduled".
            if (subClientCommonProp.NextBackupTime != 0)
            {
                if(job !=null && job.JobSummary.Status == "Running")
                    return "Running";

                return "Active";
            } 

            return "NotScheduled";
        }

        public static string GetLastRun(Job job, CommvaultSubClientProperties subClientProp)
        {
            // Order matters: no recorded backup time or no job gives "N/A" before the job status
            // is read. A running job also gives "N/A", and both "CompletedWithErrors" and
            // "CompletedWithWarning" collapse to "CompletedWithWarnings". Any other status reads
            // as "Completed".
            if (subClientProp.CommonProperties.LastBackupTime == 0 || job == null)
                return "N/A";

            if (job.JobSummary.Status == "Failed")
                return "Failed";

            if (job.JobSummary.Status == "CompletedWithErrors" || job.JobSummary.Status == "CompletedWithWarning")
                return "CompletedWithWarnings";

            if (job.JobSummary.Status == "Running")
                return "N/A";

            return "Completed";
        }

        public static Job GetLastJob(CommvaultClient commvaultClient, CommvaultSubClientProperties subClientProp)
        {
            // The query covers the last five years up to and including the current day. Task.Run
            // keeps the .Result wait off the caller's synchronization context.
            string startDate = DateTime.UtcNow.AddYears(-5).ToString("dd-M-yyyy");
            // Dates use a two-digit day, an unpadded month and a four-digit year. The end date is
            // tomorrow, so jobs from today fall inside the range.
            string endDate = DateTime.UtcNow.AddDays(1).ToString("dd-M-yyyy");
            string userState = subClientProp.OwnerUserState;
            string subClientId = subClientProp.SubClientEntity.SubClientId.ToString();
            
            // Blocks until the request finishes, and any failure surfaces from Result wrapped in
            // an AggregateException.
            var listBackupJobsResponse = System.Threading.Tasks.Task.Run(() => commvaultClient.GetBackupJobsXMLAsync(startDate, endDate, userState, subClientId)).Result;

            if (listBackupJobsResponse.Jobs == null)
                return null; 

            // Takes the last listed job, so which job counts as latest depends on the order the
            // response lists them; an empty list gives null.
            Job lastJob = listBackupJobsResponse.Jobs.LastOrDefault();
            return lastJob;
        }

        /// <summary>
        /// Wraps MapOne's result in a list of zero or one item, so a job from another subscription
        /// yields an empty list instead of null.
        /// </summary>
        public List<BackupScheduleOut> Map(BackupJobDetail bjd, string subscriptionId)
        {
            BackupScheduleOut backupScheduleOut = this.MapOne(bjd, subscriptionId);
            if (backupScheduleOut == null)
                return new List<BackupScheduleOut>();
            return new List<BackupScheduleOut> {backupScheduleOut};
        }

        public static string GetVMPlatform(string backupPlatform)
        {
            string vmPlatform;
            // Platforms other than HyperV and VMware, including null, map to Unknown.
            switch (backupPlatform)
            {
                case VMPlatform.HyperV:
                    vmPlatform = ScheduleVMPlatform.WindowsServerHyperV;
                    break;
                case VMPlatform.VMware:
                    vmPlatform = ScheduleVMPlatform.VMware;
                    break;
                default:
                    vmPlatform = ScheduleVMPlatform.Unknown;
                    break;
            }

            return vmPlatform;
        }

        private static string GetJobStatus(BackupJobDetail jobDetail)
        {
            // A disabled schedule is Inactive. A stopped job is Active if a next run is set and
            // NotScheduled if not, and a job that is not stopped is Running.
            if (jobDetail.IsScheduleEnabled == false)
                return BackupJobStatus.Inactive;

            if (jobDetail.IsStopped)
                return jobDetail.NextRun.HasValue ? BackupJobStatus.Active : BackupJobStatus.NotScheduled;

            return BackupJobStatus.Running;
        }

        public static ResourceConfigOperationStatus GetBackupJobStatusEnum(string status)
        {
            switch (status)
            {
                case BackupJobStatus.Inactive:
                    return ResourceConfigOperationStatus.JobInactive;
                case BackupJobStatus.Active:
                    return ResourceConfigOperationStatus.JobActive;
                case BackupJobStatus.Running:
                    return ResourceConfigOperationStatus.JobRunning;
                case BackupJobStatus.NotScheduled:
                    return ResourceConfigOperationStatus.JobNotScheduled;
            }

            // Any status outside the four known constants, including null, maps to None.
            return ResourceConfigOperationStatus.None;
        }

        private string GetFrequency(BackupJobDetail bjd)
        {
            if (bjd.Daily.Enabled)
            {
                // Daily settings take precedence over Monthly. Daily kind maps to Daily, WeekDaily
                // and SpecificWeeks map to Weekly, and any other kind falls back to Monthly. If
                // neither setting is enabled the job is Continuous.
                switch (bjd.Daily.Kind)
                {
                    case ScheduleFrequency.Daily:
                        return ScheduleFrequencyCommvault.Daily;
                    case ScheduleFrequency.WeekDaily:
                    case ScheduleFrequency.SpecificWeeks:
                        return ScheduleFrequencyCommvault.Weekly;
                    default:
                        return ScheduleFrequencyCommvault.Monthly;
                }
            }

            if (bjd.Monthly.Enabled)
                return ScheduleFrequencyCommvault.Monthly;

            return ScheduleFrequencyCommvault.Continuous;
        }


        private DateTime GetStartTime(BackupJobDetail bjd)
        {
            if (bjd.Daily.Enabled)
                return bjd.Daily.Time;

            if (bjd.Monthly.Enabled)
                return bjd.Monthly.Time;

            // DateTime.MinValue marks a job with neither daily nor monthly timing.
            return DateTime.MinValue;
        }

        private String GetDayDesc(BackupJobDetail bjd)
        {
            if (bjd.Daily.Enabled)
            {
                switch (bjd.Daily.Kind)
                {
                    case ScheduleFrequency.Daily:
                        return String.Empty;
                    case ScheduleFrequency.WeekDaily:
                    case ScheduleFrequency.SpecificWeeks:
                        // Joins the selected days with commas, for example days Monday and Friday
                        // give "Monday, Friday".
                        return String.Join(", ", bjd.Daily.Days);
                    default:
                        return "Unknown";
                }
            }

            if (bjd.Monthly.Enabled)
                return String.Format("Every {0} {1}", bjd.Monthly.DayNumberInMonth, bjd.Monthly.DayOfWeek);

            return "Continuously";
        }

        private String GetDayOfWeek(BackupJobDetail bjd)
        {
            if (bjd.Daily.Enabled)
            {
                switch (bjd.Daily.Kind)
                {
                    case ScheduleFrequency.Daily:
                        return String.Empty;
                    case ScheduleFrequency.WeekDaily:
                    case ScheduleFrequency.SpecificWeeks:
                        return String.Join(", ", bjd.Daily.Days);
                    default:
                        return "Unknown";
                }
            }

            // Matches GetDayDesc for daily kinds but returns only the day name for monthly
            // schedules.
            if (bjd.Monthly.Enabled)
                return bjd.Monthly.DayOfWeek;

            return "Continuously";
        }

        private String GetWeekOfMonth(BackupJobDetail bjd)
        {
            if (bjd.Monthly.Enabled)
                return bjd.Monthly.DayNumberInMonth;

            // Only monthly schedules have a week of month; every other case returns an empty
            // string.
            return string.Empty;
        }

        public string GetScheduleDayDescriptionCommvault(string schFreq, string day, string week)
        {
            // Weekly returns the day as given, Monthly prefixes the week, so week "Last" and day
            // "Friday" give "Every Last Friday". Daily gives an empty string and any other
            // frequency "Unknown".
            if (schFreq == ScheduleFrequencyCommvault.Weekly)
                return day;
            if (schFreq == ScheduleFrequencyCommvault.Monthly)
                return string.Format("Every {0} {1}", week, day);
            if (schFreq == ScheduleFrequencyCommvault.Daily)
                return string.Empty;

            return "Unknown";
        }

        public string GetScheduleDayOfWeekCommvault(string schFreq, int patternFreqInterval)
        {
            // Looks the day up by number, so 3 gives "Tuesday"; a number outside 1 to 7 matches
            // nothing, and the default pair's Key is null.
            if (schFreq == ScheduleFrequencyCommvault.Weekly)
                return DayOfWeek.FirstOrDefault(x => x.Value == patternFreqInterval).Key;
            if (schFreq == ScheduleFrequencyCommvault.Monthly)
                return DayOfWeek.FirstOrDefault(x => x.Value == patternFreqInterval).Key;
            if (schFreq == ScheduleFrequencyCommvault.Daily)
                return string.Empty;

            return "Unknown";
        }

        public string GetScheduleWeekOfMonthCommvault(string schFreq, int patternFreqRelInterval)
        {
            // Looks the week up by number, so 5 gives "Last"; a number outside 1 to 5 returns
            // null.
            if (schFreq == ScheduleFrequencyCommvault.Monthly)
                return WeekOfMonth.FirstOrDefault(x => x.Value == patternFreqRelInterval).Key;

            return string.Empty;
        }
    }

}
