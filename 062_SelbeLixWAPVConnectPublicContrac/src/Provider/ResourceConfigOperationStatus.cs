namespace SelbeLix.WAP.VConnect.Public.Contracts.Provider
{
    /// <summary>
    /// Defines resource operation status.
    /// </summary>
    public enum ResourceConfigOperationStatus
    {
        /// <summary>
        /// Values are stored; append new members at the end with new numbers.
        /// </summary>
        None = 0,

        CreateRequested = 1,

        CreateInProgress = 2,

        CreatedSuccessfully = 3,

        ErrorCreating = 4,

        DeleteRequested = 5,

        DeleteInProgress = 6,

        DeletedSuccessfully = 7,

        ErrorDeleting = 8,

        /// <summary>
        /// Creation finished but the resource is in error, unlike ErrorCreating.
        /// </summary>
        CreatedInError = 9,

        SuspendRequested = 10,

        SuspendedSuccessfully = 11,

        ErrorSuspending = 12,

        ResumeRequested = 13,

        ResumedSuccessfully = 14,

        ErrorResume = 15,

        Retrying = 16,

        Disabled = 17,

        Stopped = 18,

        Running = 19,

        /// <summary>
        /// Operation waits for a scheduled time.
        /// </summary>
        Scheduled = 20,

        WaitingForApproval = 21,

        /// <summary>
        /// Names the VM, backup-schedule and resource-config paths use for the statuses above.
        /// </summary>
        PendingApproval = WaitingForApproval,
        RunScript = CreateRequested,
        Creating = CreateInProgress,
        Succeeded = CreatedSuccessfully,
        Failed = ErrorCreating,
        DeletePending = DeleteRequested,
        Deleted = DeletedSuccessfully,
        Completed = CreatedSuccessfully,
        InProgress = CreateInProgress,
        Deleting = DeleteInProgress,
        CallStarted = DeleteInProgress
    }
}
