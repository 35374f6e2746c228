/*
 * Plain data shapes for a backup job: its identity, platform, schedule flags, retention counts and
 * last-run outcome, with nested daily and monthly schedule blocks. BackupJobExtended adds the
 * job's objects and sessions, and both shapes serve as payloads of the ScriptResult wrappers in
 * the Results namespace.
 */
using SelbeLix.WAP.Common;
using System;
using System.Collections.Generic;

namespace SelbeLix.WAP.VConnect.Api.Backups.Objects
{
    public class BackupJobDetail
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string TaskId { get; set; }
        public string BackupPlatform { get; set; }
        public string JobType { get; set; }
        public bool IsScheduleEnabled { get; set; }
        public bool IsStopped { get; set; }
        /// <summary>
        /// Nullable, unlike LastRun, StartDate and EndDate, which hold DateTime.MinValue when never
        /// set.
        /// </summary>
        public DateTime? NextRun { get; set; }
        public int RetainCycles { get; set; }
        public int RetainDays { get; set; }
        public string LastResult { get; set; }

        public DateTime LastRun { get; set; }
        public string LastStatus { get; set; }

        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public DailySchedule Daily { get; set; }
        public MonthlySchedule Monthly { get; set; }
        public int BackupConnectionId { get; set; }

        public class DailySchedule
        {
            public string Kind { get; set; }
            public bool Enabled { get; set; }
            public List<string> Days { get; set; }
            public DateTime Time { get; set; }
        }

        public class MonthlySchedule
        {
            public bool Enabled { get; set; }
            public DateTime Time { get; set; }
            public string DayNumberInMonth { get; set; }
            public string DayOfWeek { get; set; }
        }
    }

    /// <summary>
    /// Adds the job's objects and its session history to the base detail; either list stays null
    /// unless something sets it.
    /// </summary>
    public class BackupJobExtended : BackupJobDetail
    {
        public List<BackupJobObject> JobObjects { get; set; }
        public List<BackupJobSession> BackupSessions { get; set; }
    }
}
