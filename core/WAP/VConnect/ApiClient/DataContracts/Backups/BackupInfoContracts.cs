using Newtonsoft.Json;
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;

namespace SelbeLix.WAP.VConnect.ApiClient.DataContracts.Backups
{
    /// <summary>
    /// A backup schedule as kept in its resource config's custom properties (the VMs as JSON).
    /// </summary>
    public class BackupScheduleInfo : IResourceInfo
    {
        public string ScheduleId { get; set; }
        public string SubscriptionId { get; set; }
        public long ResourceConfigId { get; set; }
        public string VMPlatform { get; set; }
        public string LastRun { get; set; }
        public int RetentionPoints { get; set; }
        public string ScheduleFreq { get; set; }
        public string ScheduleTime { get; set; }
        public string ScheduleDayOfWeek { get; set; }
        public string ScheduleWeekOfMonth { get; set; }
        public string ScheduleDayDesc { get; set; }
        public string NextRunTime { get; set; }
        public string VirtualMachines { get; set; }

        public BackupScheduleInfo()
        {
        }

        /// <summary>
        /// Reads the schedule back from the resource config's custom properties.
        /// </summary>
        public BackupScheduleInfo(IResourceConfigData data)
        {
            DataMapper.FillProperties(this, data.GetCustomProperties(false));
        }

        /// <summary>
        /// Takes the schedule's fields (its id as ScheduleId, the times as round-trip text, the
        /// VMs as JSON) for the resource config it is stored in.
        /// </summary>
        public BackupScheduleInfo(BackupScheduleOut schedule, long resourceConfigId)
        {
            ScheduleId = schedule.Id;
            SubscriptionId = schedule.SubscriptionId;
            ResourceConfigId = resourceConfigId;
            VMPlatform = schedule.VMPlatform;
            LastRun = schedule.LastRun;
            RetentionPoints = schedule.RetentionPoints;
            ScheduleFreq = schedule.ScheduleFreq;
            ScheduleTime = schedule.ScheduleTime.ToString("o");
            ScheduleDayOfWeek = schedule.ScheduleDayOfWeek;
            ScheduleWeekOfMonth = schedule.ScheduleWeekOfMonth;
            ScheduleDayDesc = schedule.ScheduleDayDesc;
            NextRunTime = schedule.NextRunTime?.ToString("o");
            if (schedule.Details?.VirtualMachines != null)
                VirtualMachines = JsonConvert.SerializeObject(schedule.Details.VirtualMachines);
        }
    }

    /// <summary>
    /// A backup restore point as kept in its resource config's custom properties.
    /// </summary>
    public class BackupRestorePointInfo : IResourceInfo
    {
        public string RestorePointId { get; set; }
        public string SubscriptionId { get; set; }
        public long ResourceConfigId { get; set; }
        public string VMName { get; set; }
        public string VirtualMachine { get; set; }
        public string VMPlatform { get; set; }
        public string JobId { get; set; }
        public string JobName { get; set; }
        public string JobFullName { get; set; }
        public string CreationTimeUtc { get; set; }
        public string Type { get; set; }
        public string State { get; set; }
        public long ApproxSize { get; set; }
        public long EffectiveMemoryMb { get; set; }

        public BackupRestorePointInfo()
        {
        }

        /// <summary>
        /// Reads the restore point back from the resource config's custom properties.
        /// </summary>
        public BackupRestorePointInfo(IResourceConfigData data)
        {
            DataMapper.FillProperties(this, data.GetCustomProperties(false));
        }

        /// <summary>
        /// Takes the restore point's fields (its id as RestorePointId, its VM as VMName, the
        /// creation time as round-trip text) for the resource config it is stored in.
        /// </summary>
        public BackupRestorePointInfo(BackupRestorePointOut restorePoint, long resourceConfigId)
        {
            RestorePointId = restorePoint.Id;
            SubscriptionId = restorePoint.SubscriptionId;
            ResourceConfigId = resourceConfigId;
            VMName = restorePoint.VirtualMachine;
            VirtualMachine = restorePoint.VirtualMachine;
            VMPlatform = restorePoint.VMPlatform;
            JobId = restorePoint.JobId;
            JobName = restorePoint.JobName;
            JobFullName = restorePoint.JobFullName;
            CreationTimeUtc = restorePoint.CreationTimeUtc.ToString("o");
            Type = restorePoint.Type;
            State = restorePoint.State;
            ApproxSize = restorePoint.ApproxSize;
            EffectiveMemoryMb = restorePoint.EffectiveMemoryMb;
        }
    }
}
