namespace SelbeLix.WAP.VConnect.Api
{
    /// <summary>
    /// Messages and the permission name of the snapshot operations (SnapshotsService).
    /// </summary>
    internal static partial class Consts
    {
        /// <summary>The tenant command that allows creating and deleting snapshots (one of DefaultCommands).</summary>
        public const string TENANT_USER_OP_CREATE_DELETE_SNAPSHOT = "Snapshot";

        public const string ErrorSnapshotOpFailedHeader = "Snapshot operation failed: ";
        public const string ErrorSnapshotOpFailedSnapName = "Snapshot operation failed: {0}";
        public const string ErrorSnapshotOpFailedQuotaExceed = "Cannot create a snapshot of VM {0}: it already has the {1} snapshots allowed per VM.";
        public const string ErrorSnapshotOpFailedSnapNameDuplicate = "A snapshot named {0} already exists.";
        public const string SuccessSnapshotCreatedMsg = "Snapshot created successfully.";
        public const string ErrorInvalidVmId = "The VM id is not valid.";
        public const string ErrorInvalidVSphereConnectionId = "The vSphere connection id is not valid.";
    }
}
