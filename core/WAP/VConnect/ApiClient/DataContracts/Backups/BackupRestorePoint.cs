using System;
using System.Collections.Generic;
using System.Linq;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.Backups;

namespace SelbeLix.WAP.VConnect.ApiClient.DataContracts.Backups
{
    public class BackupRestorePointConnectionInfo
    {
        public int BackupConnectionId { get; set; }

        public int ConnectionId { get; set; }

        public ConnectionTypeEnum ConnectionType { get; set; }

        public bool IsVMCloudBackupConnection { get; set; }
    }

    public class BackupRestorePointHostInfo
    {
        public string ServerName { get; set; }

        public string UserName { get; set; }

        /// <summary>
        /// VM CLoud server details required for SPF Dedup VDisk restore.
        /// This will be populated from remoteArgs field in connection details
        /// and will be null for non SPF Dedup VM Backup.
        /// </summary>
        public VMCloudConnectionDetailsIn VMCloudServerInfo { get; set; }

        /// <summary>
        /// Sync VM operation can run this workflow
        /// </summary>
        public bool IsSyncVM { get; set; }

        /// <summary>
        /// VMCloudServerInfo is never null after construction, even for hosts that are not SPF
        /// Dedup.
        /// </summary>
        public BackupRestorePointHostInfo() {
            VMCloudServerInfo = new VMCloudConnectionDetailsIn();
        }

        public BackupRestorePointHostInfo(string serverUrl, string userName) : this()
        {
            var uri = new Uri(serverUrl);
            ServerName = uri.Host;
            UserName = userName;
         }

        /// <summary>
        /// Server name and user come from the SPF URL and user name, so SPFServerUrl must be a
        /// valid absolute URI. The object then replaces the empty default set by the base
        /// constructor.
        /// </summary>
        public BackupRestorePointHostInfo(VMCloudConnectionDetailsIn vmCloudServerInfo) : this(vmCloudServerInfo.SPFServerUrl, vmCloudServerInfo.SPFServerUsername)
        {
            VMCloudServerInfo = vmCloudServerInfo;
        }
    }
    public class GetBackupCreateOptionsInput
    {
        public string VMPlatform { get; set; }

        public int ConnectionId { get; set; }

        public int BackupConnectionId { get; set; }

        public ConnectionTypeEnum BackupConnectionType { get; set; }

        /// <summary>
        /// used to differentiate options for create schedule and restore point
        /// </summary>
        public bool IsCreateMode { get; set; }
    }

    public class SpfHostClusterDetails
    {
        public string HostName { get; set; }
        public List<HyperVVirtualMachine> VmInfoList { get; set; }
        public SpfClusterInfo ClusterDetails { get; set; }
    }

    public class SpfClusterInfo
    {
        public string ClusterName { get; set; }
        public List<string> Nodes { get; set; }
    }

    public class BackupRestorePointIn
    {
        public string Id { get; set; }

        public string VMPlatform { get; set; }

        public string RestoreMode { get; set; }

        public string BackupJobName { get; set; }

        public string VirtualMachineName { get; set; }

        public string NewVirtualMachineName { get; set; }

        public int BackupConnectionId { get; set; }

        public int ConnectionId { get; set; }

        public int SubClientId { get; set; }

        public string HyperVCloudId { get; set; }

        /// <summary>
        /// Log-friendly summary; ids only, no connection ids.
        /// </summary>
        public override string ToString()
        {
            return $"Restore Point Input [Backup Schedule Name: {BackupJobName} | " +
                $"Restore Mode: {RestoreMode} | RP Id: {Id} | VM Name: {VirtualMachineName} | New VM Name: {NewVirtualMachineName}]";

        }
    }

    /// <summary>
    /// Set of input parameters needed to execute RestorePoint API
    /// </summary>
    public class RestorePointIn
    {   
        public string JobName { get; set; }
        
        /// <summary>
        /// For Commvault its the subclient.id and for Spectral its the backup.object_id in STS
        /// </summary>
        public string JobId { get; set; }
        
        public string VMName { get; set; }

        /// <summary>
        /// For Commvault its the jobid and for Spectral its the SnapshotId
        /// </summary>
        public string RestorePointId { get; set; }
        
        public long ResourceConfigId { get; set; }
        
        public int BackupConnectionId { get; set; }        
    }

    public class BackupRestorePointOut
    {
        public string Name { get; set; }

        public string VirtualMachine { get; set; }

        public string VMPlatform { get; set; }

        public long ResourceConfigId { get; set; }

        /// <summary>
        /// String alias of Id for clients that key rows on "id".
        /// </summary>
        public string id => Id;

        /// <summary>
        /// Id can be the backup service JobId or per restore point identifiers
        /// maintained by Backup Services API Service
        /// </summary>
        public string Id { get; set; }
        
        public int BackupConnectionId { get; set; }

        public ConnectionTypeEnum BackupConnectionType { get; set; }

        public int ConnectionId { get; set; }

        /// <summary>
        /// Backup Service Job id e.g. Commvault.Job.ID 
        /// </summary>
        public string JobId { get; set; }

        /// <summary>
        /// Name of job e.g. Client1.Subclient1 in Commvault case.... This is also the VirtualMachine name
        /// </summary>
        public string JobFullName { get; set; }

        /// <summary>
        /// Name of the schedule e.g. Subclient1 for above Commvault case
        /// </summary>
        public string JobName { get; set; }

        /// <summary>
        /// UTC Time of Backup completion
        /// </summary>
        public DateTime CreationTimeUtc { get; set; }

        public string Type { get; set; }

        public long ApproxSize { get; set; }

        public long EffectiveMemoryMb { get; set; }

        public string State { get; set; }

        public string SubscriptionId { get; set; }

        public int BackupClientId { get; set; }

        public int SubClientId { get; set; }
    }

    public class BackupScheduleDetailsOut
    {
        public List<BackupVirtualMachineOut> VirtualMachines { get; set; }

        public List<BackupSessionOut> BackupSessions { get; set; }
    }

    public class BackupScheduleOut
    {
        /// <summary>
        /// String alias of Id for clients that key rows on "id".
        /// </summary>
        public string id => Id;

        /// <summary>
        /// Id can be the backup service JobId or per restore point identifiers
        /// maintained by Backup Services API Service
        /// </summary>
        public string Id { get; set; }

        public string SubscriptionId { get; set; }

        public int BackupConnectionId { get; set; }

        public ConnectionTypeEnum BackupConnectionType { get; set; }

        public string FullName { get; set; }

        public string Name { get; set; }

        public string VMPlatform { get; set; }

        public string Type { get; set; }

        public string Status { get; set; }

        public string LastRun { get; set; }

        public int RetentionPoints { get; set; }

        public string ScheduleFreq { get; set; }

        public DateTime ScheduleTime { get; set; }

        public string ScheduleDayOfWeek { get; set; }

        public string ScheduleWeekOfMonth { get; set; }

        public VMCloudConnectionDetailsIn VMCloudServerInfo { get; set; }

        public string ScheduleDayDesc { get; set; }

        public DateTime? NextRunTime { get; set; }

        public BackupScheduleDetailsOut Details { get; set; }

        public long ResourceConfigId { get; set; }

        /// <summary>
        /// Display text for the schedule. For "daily" only the time is shown, such as "9:30 PM" in
        /// an en-US culture. Weekly and monthly prefix ScheduleDayDesc. Any other value, null
        /// included, shows "-".
        /// </summary>
        public string ScheduleString
        {
            get
            {
                // The match is case-sensitive, so "Daily" falls to the default.
                switch(ScheduleFreq)
                {
                    case "daily":
                        return ScheduleTime.ToShortTimeString();
                    case "weekly":
                    case "monthly":
                        return $"{ScheduleDayDesc} {ScheduleTime.ToShortTimeString()}";
                    default:
                        return "-";
                }

            }
        }

        /// <summary>
        /// 24-hour form, such as "21:30", and independent of culture, unlike ScheduleString.
        /// </summary>
        public string ScheduleTimeStr => ScheduleTime.ToString("HH:mm");

        public string LastFailureReason { get; set; }


        public List<ConnectionBasicInfo> AssociatedConnectionsInfo { get; set; }

    }

    public class BackupSessionOut
    {
        public string Name { get; set; }

        public string TaskId { get; set; }

        public string SessionId { get; set; }

        public DateTime SessionCreationTime { get; set; }

        public string SessionResult { get; set; }

        public string Status { get; set; }

        public string VirtualMachine { get; set; }

        public string Reason { get; set; }

        public DateTime QueuedTime { get; set; }

        public bool IsFullBackup { get; set; }

    }

    public class BackupVirtualMachineOut
    {
        /// <summary>
        /// This name must match with the VMConfigData record's UniqueId property
        /// </summary>
        public string Name { get; set; }

        public string VSphereVMId { get; set; }

        public int VMConfigId { get; set; }

        public string HyperVId { get; set; }

        public int ConnectionId { get; set; }        
    }

    /// <summary>
    /// Fields shared by create and update schedule requests; the times and days are strings, parsed
    /// elsewhere.
    /// </summary>
    public class AbstractBackupScheduleIn
    {
        public string VMPlatform { get; set; }

        public bool RunBackupNow { get; set; }

        public string SchedulingFrequency { get; set; }

        public string ScheduleTime { get; set; }

        public string DayOfWeek { get; set; }

        public string WeekOfMonth { get; set; }

        public int RetentionPoints { get; set; }

        public List<string> VirtualMachines { get; set; }

        public int ConnectionId { get; set; }

        public int BackupConnectionId { get; set; }

        public ConnectionTypeEnum BackupConnectionType { get; set; }

    }

    public class CreateBackupScheduleIn : AbstractBackupScheduleIn
    {
        /// <summary>
        /// Provided by the caller
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Generated by control panel
        /// </summary>
        public long ResourceConfigId { get; set; }
    }

    public class UpdateBackupScheduleIn : AbstractBackupScheduleIn
    {
        /// <summary>
        /// Provided by the caller when generated by Backup service
        /// For non-commvault connections doesn't make sense
        /// Need to verify the impact on all backup connections before
        /// completely removing the field
        /// </summary>
        public string FullName { get; set; }

        public string Id { get; set; }

        /// <summary>
        /// Generated by control panel
        /// </summary>
        public long ResourceConfigId { get; set; }
    }

    /// <summary>
    /// PostEnable/Delete input
    /// </summary>
    public class BackupScheduleIn
    {
        /// <summary>
        /// Id will be the subClientId for the Commvault connection, or mem snapshot id for the VMCloud connection
        /// </summary>
        public string JobId { get; set; }

        /// <summary>
        /// FullName will be the commvault job fullName or the backup schedule name for non-commvault backups
        /// This name will be the unique key to identify the backup schedule. That's why the monitoring shouldn't
        /// change the job name for a given backup schedule, otherwise it will count as an addition of a new backup
        /// schedule.
        /// </summary>
        public string JobName { get; set; }

        public string Operation { get; set; }

        public int BackupConnectionId { get; set; }

        public ConnectionTypeEnum BackupConnectionType { get; set; }

        public string VMPlatform { get; set; }

        public long ResourceConfigId { get; set; }
    }

    /// <summary>
    /// To display lists Name value pairs in Create Schedule Page
    /// </summary>
    public class KeyValuePair
    {
        /// <summary>
        /// Carries a display key and value for option lists.
        /// </summary>
        public KeyValuePair(string key, string value)
        {
            Key = key;
            Value = value;
        }

        public string Key { get; set; }
        public string Value { get; set; }
    }

    public class CreateBackupScheduleOptions
    {
        public List<KeyValuePair> Times { get; set; }

        public List<KeyValuePair> DaysOfWeek { get; set; }

        public List<KeyValuePair> WeeksOfMonth { get; set; }

        public bool IsQuotaExceeded { get; set; }

        public int RestorePointsPerBackupQuota { get; set; }

        public List<HyperVVirtualMachine> HyperVVirtualMachines { get; set; }

        /// <summary>
        /// This will be used to handle UI changes if required. e.g. show warning message etc.
        /// </summary>
        public ConnectionTypeEnum ConnectionType { get; set; }

        public List<KeyValuePair> CommvaultStoragePolicies { get; set; }
    }
}
