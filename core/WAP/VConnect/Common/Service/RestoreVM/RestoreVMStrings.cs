namespace SelbeLix.WAP.VConnect.Resource
{
    /// <summary>
    /// Strings of the VM restore helpers (RestoreVMHelper); the resource table was not part of the source.
    /// </summary>
    internal static class CommonString
    {
        /// <summary>{0}: the quota message.</summary>
        public const string VMQuotaExceeded = "The restored VM exceeds the subscription quota: {0}";
        /// <summary>The compute instance group of data-plane (SPF) VMs.</summary>
        public const string RedHatPlatform = "RedHat";
        public const string ManagedDataProfile = "ManagedData";
        /// <summary>The creation source recorded on a VM config made for a restored VM.</summary>
        public const string DataPlaneCreationSource = "Restore";
        /// <summary>{0}: the script's message.</summary>
        public const string RestorePostScriptFailed = "The post-restore script failed: {0}";
        /// <summary>{0}: the message, {1}: the restore point, {2}: the exception.</summary>
        public const string RestorePostScriptLog = "{0}\nRestore point: {1}\nException: {2}";
    }
}

namespace SelbeLix.WAP.Common
{
    /// <summary>
    /// Messages of the restore-to-original-location paths (RestoreVMToOrigLocationVMware/HyperV).
    /// </summary>
    internal static partial class Resources
    {
        internal static class VConnectManager
        {
            internal const string RestoreNoSuch = "No VM with this name can be restored in the subscription.";
            /// <summary>{0}: the backup server's message.</summary>
            internal const string RestoreVmOperationFailedMessage = "Restoring the VM failed: {0}";
            internal const string VmmCloudNotFound = "The VMM cloud of the VM was not found.";
            /// <summary>{0}: the check's message.</summary>
            internal const string ValidateVMAvailabilityFailedMessage = "Checking that the VM is available failed: {0}";
            internal const string VmNotAvailableMessage = "The VM is not available.";
        }

        internal static class ResourceManager
        {
            /// <summary>{0}: the message, {1}: the input, {2}: the exception.</summary>
            internal const string ExceptionDetails = "{0}\nInput: {1}\nException: {2}";
        }

        internal static class RestoreOperationMessages
        {
            internal const string RestoreTargetToBeDestroyed = "Restored to its original location; the VM it replaced is removed.";
        }
    }
}
