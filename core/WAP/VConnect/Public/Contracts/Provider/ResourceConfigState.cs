namespace SelbeLix.WAP.VConnect.Public.Contracts.Provider
{
    /// <summary>
    /// Defines resource configuration state.
    /// </summary>
    public enum ResourceConfigState
    {
        /// <summary>
        /// Values are stored; the gaps leave room for more states.
        /// </summary>
        Unknown = 0,

        Created = 100,

        Deleted = 200,

        /// <summary>
        /// Name used by the delete paths for a deleted config; stored as Deleted.
        /// </summary>
        Removed = Deleted,

        Error = 300,

        WaitingForApproval = 400,

        /// <summary>
        /// A VM being set up before its deployment; the other names below are used by the VM and
        /// resource-config paths for the states above.
        /// </summary>
        Configuring = 50,

        Success = Created,

        Active = Created,

        PendingApproval = WaitingForApproval,

        /// <summary>
        /// A resource found on a platform by a discovery job.
        /// </summary>
        Discovered = 500,

        DiscoveryFound = Discovered,

        /// <summary>
        /// A VM config whose machine is no longer found on its platform.
        /// </summary>
        VmNotFoundOrDeleted = 600,

        Reconfigured = 700
    }
}
