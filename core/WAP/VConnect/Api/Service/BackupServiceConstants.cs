using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Public.Contracts;

namespace SelbeLix.WAP.VConnect.Api.Service
{
    /// <summary>
    /// Messages of the backup schedule services.
    /// </summary>
    public static class StringConstants
    {
        public const string FeatureNotLicensed = "The feature is not licensed.";
        public const string BackupScheduleExists = "A backup schedule with this name already exists in subscription {0}.";
        public const string BackupScheduleCreateFail = "Failed to create the backup schedule: ";
        public const string BackupScheduleEditFail = "Failed to update the backup schedule: ";
        public const string BackupScheduleDeleteFail = "Failed to delete the backup schedule: ";
        public const string BackupScheduleRunFail = "Failed to run the backup schedule: {0} {1} {2}";
        public const string BackupScheduleInvalidOperation = "The backup schedule operation is not valid.";
        public const string BackupScheduleConnectionInvalid = "The backup connection is not valid.";
        public const string BackupSchedulesNotSupported = "Backup schedules are not supported on this connection.";
        public const string PlatformConnectionNotFound = "No platform connection found for subscription ";
        public const string PlatformConnectionTypeInvalid = "The platform connection type is not valid for backups.";

        // Resource templates (ResourceTemplatesService): role types, setting keys and parameter types.
        public const string TagResourceVM = "VM";
        public const string TagResourceScript = "Script";
        public const string TagResourceRunbook = "Runbook";
        public const string KeyVmOsType = "VmOsType";
        public const string KeyVmDiskArray = "VmDiskArray";
        public const string KeyVirtualMachineTemplateId = "VirtualMachineTemplateId";
        public const string KeyScriptId = "ScriptId";
        public const string KeyRunbookTemplateId = "RunbookTemplateId";
        public const string ParamValueVmOsTypeSuffix = "_VmSize";
        public const string ParamValueDiskNameSuffix = "_DiskCount";
        public const string ParamValueVmAllowedValue = "AllowedValue";
        public const string ParamValueDiskArray = "DiskArray";
        public const string ParamValueSecureString = Parameter.SecureStringType;
        public const string StringTyoe = Parameter.StringType;
        public const string GeneralPurpose = "GeneralPurpose";
        public const string CategoryGuest = "Guest";
        public const string TagVcpu = " vCPU";
        public const string TagMemMB = " MB";
        public const string Azure = VConnectConstants.ComputeInstanceGroup.AzureDefault;
        public const string AWS = VConnectConstants.ComputeInstanceGroup.AwsDefault;
        public const string OpenStack = VConnectConstants.ComputeInstanceGroup.OpenStackDefault;
    }

    /// <summary>
    /// Messages of the Veeam backup job scripts.
    /// </summary>
    public static class ResourceStrings
    {
        public const string VeeamBackupScheduleNoVMSelected = "No virtual machine is selected for the backup schedule.";
        public const string VeeamBackupScheduleNoMachineNames = "Could not read the virtual machines of the backup job: ";
        public const string VeeamAddBackupJobObjectError = "Could not add the virtual machines to the backup job: ";
        public const string VeeamRemoveBackupJobObjectError = "Could not remove the virtual machines from the backup job: ";
    }

    /// <summary>
    /// Messages and titles of the restore point operations.
    /// </summary>
    public static class VConnectResource
    {
        public const string ConnectionIsNotValid = "The backup connection is not valid.";
        public const string ErrorFetchingRestorePoint = "Error fetching the restore points: ";
        public const string CannotFindRestorePointError = "The restore point was not found.";
        public const string ErrorBackupRestoreVM = "Error restoring the virtual machine: ";
        public const string ErrorRestorePointDelettion = "The restore point could not be deleted.";
        public const string ErrorRestorePointDelettionNotSupported = "Deleting restore points is not supported on this connection.";
        public const string BackupRestoreVMInplaceOperationTitle = "Restore VM to its original location";
        public const string BackupRestoreVMAlternateOperationTitle = "Restore VM to a new location";
        public const string RemoveRestorePointOperationTitle = "Remove restore point";
    }

    public static class VConnectModule
    {
        public const string Backups_InplaceRestore = "Backups_InplaceRestore";
        public const string Backups_AlternateRestore = "Backups_AlternateRestore";
    }

    public static class RestoreModeType
    {
        public const string Inplace = "inplace";
    }

    public static class AppMessageConstants
    {
        public const string ErrorGetVmCloudBackupConnection = "Error reading the VM cloud backup connections: {0}";
    }

    /// <summary>
    /// VM platform names as the backup schedules carry them (Azure VMs back up to Cloudian).
    /// </summary>
    public static class HyperVConsts
    {
        public const string VMPlatformHyperV = VConnectConstants.HyperVVMPlatform;
        public const string VMPlatformAzure = "Azure";
    }

    public static class VMPlatforms
    {
        public const string HyperV = VConnectConstants.HyperVVMPlatform;
    }

    public static class BackupJobConstants
    {
        public const string VmPlatformHyperv = VConnectConstants.HyperVVMPlatform;
        public const string VmPlatformVmware = VConnectConstants.VMwareVMPlatform;
        /// <summary>The subscription connection's navigation property to its platform connection.</summary>
        public const string ConnectionProperty = "Connection";
    }

    public static class ResourceConfigGroups
    {
        public const string VConnectResourceConfigGroup = "Default"; // the default resource group (ResourceGroupInfo.DefaultResourceGroupName) ensured before a backup config is added
    }

    /// <summary>
    /// The user the configuration seed stores on the connections it creates.
    /// </summary>
    public static class CommonConsts
    {
        public const string SystemUser = "VConnect Configuration Seed";
    }

    /// <summary>
    /// Custom properties of the platform and subscription connections naming their backup connections.
    /// </summary>
    public static class ProvisioningConstants
    {
        public const string BackupConnectionType = "BackupConnectionType";
        public const string BackupConnectionId = VConnectConstants.CustomProperties.BackupConnections;
    }

    public static class BackupConstants
    {
        public const string BACKUP_CONNECTIONS_KEY_NAME = VConnectConstants.CustomProperties.BackupConnections;
    }

    public static class T001ProviderConstants
    {
        public const ConnectionTypeEnum COMMVAULT_CONN_TYPE = ConnectionTypeEnum.Commvault;
        public const ConnectionTypeEnum VEEAM_BACKUP_CONN_TYPE = ConnectionTypeEnum.Veeam;
        public const string ERROR_PREFIX = "Error: ";
    }

    /// <summary>
    /// The status of a backup job as the schedule lists it.
    /// </summary>
    public static class BackupJobStatus
    {
        public const string Active = "Active";
        public const string Inactive = "Inactive";
        public const string Running = "Running";
        public const string NotScheduled = "NotScheduled";
    }

    /// <summary>
    /// The daily kinds of a Veeam job schedule.
    /// </summary>
    public static class ScheduleFrequency
    {
        public const string Daily = "Everyday";
        public const string WeekDaily = "WeekDays";
        public const string SpecificWeeks = "SelectedDays";
    }

    /// <summary>
    /// Schedule frequencies as the backup schedules list them.
    /// </summary>
    public static class ScheduleFrequencyCommvault
    {
        public const string Daily = "Daily";
        public const string Weekly = "Weekly";
        public const string Monthly = "Monthly";
        public const string Continuous = "Continuous";
    }

    /// <summary>
    /// The platform a Veeam job reports for its VMs.
    /// </summary>
    public static class VMPlatform
    {
        public const string HyperV = "HyperV";
        public const string VMware = "VMware";
    }

    /// <summary>
    /// The VM platform names the schedules show.
    /// </summary>
    public static class ScheduleVMPlatform
    {
        public const string WindowsServerHyperV = VConnectConstants.HyperVVMPlatform;
        public const string VMware = VConnectConstants.VMwareVMPlatform;
        public const string Unknown = "Unknown";
    }

    /// <summary>
    /// Instance names of Commvault's virtual server agents.
    /// </summary>
    public static class InstanceNameHelpers
    {
        public const string VmwareInstanceName = "VMware";
        public const string HyperVInstanceName = "Hyper-V";
    }
}
