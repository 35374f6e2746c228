/*
 * String values used to build Commvault backup, schedule, restore and browse requests. Every value
 * is a string, including numeric codes and 0/1 flags, so they go into requests as text and
 * comparing one with an int needs a parse first. The constants are grouped by request kind: change
 * actions, schedule and policy fields, restore options, and browse parameters.
 */
namespace SelbeLix.WAP.Common
{
    public class CommvaultConstants
    {
        /// <summary>
        /// These action words are upper case, unlike the mixed-case Add and Delete in
        /// VConnectConstants.VMDiskOperation, so the two sets cannot stand in for each other in
        /// case-sensitive comparisons.
        /// </summary>
        public const string Add = "ADD";
        public const string Overwrite = "OVERWRITE";
        public const string Delete = "DELETE";

        /// <summary>
        /// Numeric codes are kept as strings; their meaning comes from the backup service, not from
        /// anything computed here.
        /// </summary>
        public const string Type = "9";
        public const string SubType = "VMName";
        public const string IsEquals = "1";
        public const string AppName = "Virtual Server";
        public const string BackupSetName = "defaultBackupSet";
        public const string RetentionJobType = "NO_OF_DAYS";
        public const string FullBackupLevel = "Full";
        public const string CalendarId = "1";
        public const string CalenderName = "standard";
        public const string TimeZoneId = "100";
        public const string TimeZoneName = "(UTC) Coordinated Universal Time";
        /// <summary>
        /// Monthly, Weekly and Daily are capitalised words while MonthlyRelative is lower case with
        /// an underscore, so each frequency value must be used exactly as written.
        /// </summary>
        public const string Monthly = "Monthly";
        public const string MonthlyRelative = "monthly_relative";
        public const string Weekly = "Weekly";
        public const string Daily = "Daily";

        public const string FreqRecurrenceFactor = "1";
        public const string SubTaskType = "2";
        public const string OperationType = "2";
        public const string InitiatedFrom = "GUI";
        public const string PolicyType = "DATA_PROTECTION";
        public const string SequenceNumber = "10";
        /// <summary>
        /// TaskType holds "IMMEDIATE", which is neither of the two schedule task types above it.
        /// </summary>
        public const string TaskTypeSchedule = "SCHEDULE";
        public const string TaskTypeSchedulePolicy = "SCHEDULE_POLICY";
        public const string TaskType = "IMMEDIATE";

        /// <summary>
        /// RestoreInitiatedFrom is "1" while InitiatedFrom above is "GUI", so schedule and restore
        /// requests carry their origin in different forms.
        /// </summary>
        public const string RestoreInitiatedFrom = "1";
        public const string ApplicationId = "106";
        public const string RestoreSubTaskType = "3";
        /// <summary>
        /// RestoreOperationType is the word "RESTORE", while OperationType above is the code "2".
        /// </summary>
        public const string RestoreOperationType = "RESTORE";
        public const string AddToFailOverCluster = "0";
        public const string ResourcePoolPath = "/";
        public const string PassUnconditionalOverride = "1";
        public const string UseVcloudCredentials = "1";
        public const string PowerOnVmAfterRestore = "1";
        public const string TransportMode = "0";
        public const string RestoreToDefaultHost = "0";
        public const string DiskOption = "0";
        public const string IsDiskBrowse = "1";

        /// <summary>
        /// Browse and restore-content options, again as "0"/"1" text rather than booleans.
        /// </summary>
        public const string ViewType = "0";
        public const string VolumeLeveRestore = "0";
        public const string VolumeLevelRestoreType = "1";
        public const string CopyPrecedence = "0";
        public const string TypeTimeRange = "54";
        public const string ListMedia = "0";
        public const string UseExactIndex = "0";
        public const string NoImage = "1";
        public const string FromTime = "0";
        public const string ClusterDbBackedup = "0";
        public const string IsFromBrowseBackup = "1";
        public const string PreserveLevel = "1";
        public const string StripLevelType = "0";
        public const string RestoreAcls = "1";
        public const string StripLevel = "0";
        public const string OverwriteFiles = "1";
        public const string UnconditionalOverwrite = "1";
        public const string DetectRegularExpression = "1";
        public const string IsLegalHold = "0";
        public const string RestoreAclTypes = "3";
        public const string InvokeLevel = "0";
        public const string RestorePolicyType = "0";
        /// <summary>
        /// Starts with a percent-encoded path segment and carries two more query parameters after
        /// "&amp;", so it belongs in a URL query as is; encoding it again would turn "%" into "%25"
        /// and "&amp;" into "%26".
        /// </summary>
        public const string FullBrowsePath = "%5C&showDeletedFiles=true&vsDiskBrowse=true";
        public const string QueryType = "0";
        public const string QueryId = "0";
        public const string BrowseOperationType = "browse";
        /// <summary>
        /// Holds the word "new", not a "1"/"0" flag like the other Is… values.
        /// </summary>
        public const string IsRestoreToNewLocation = "new";
    }
}
