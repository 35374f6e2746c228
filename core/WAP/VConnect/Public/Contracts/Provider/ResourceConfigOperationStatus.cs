/*
 * Status of the latest operation on a resource config. Values 0 to 21 form the core set; the block
 * after them declares aliases sharing those numbers, and 22 onward are separate statuses. Aliases
 * are equal values, so they cannot be told apart at run time. A stored number keeps only the
 * value, Enum.ToString returns just one of the names, and a switch cannot have case labels for
 * both. For example, Completed and Succeeded both equal 3, the same as CreatedSuccessfully.
 */
namespace SelbeLix.WAP.VConnect.Public.Contracts.Provider
{
    /// <summary>
    /// Defines resource operation status.
    /// </summary>
    public enum ResourceConfigOperationStatus
    {
        None = 0,

        CreateRequested = 1,

        CreateInProgress = 2,

        CreatedSuccessfully = 3,

        ErrorCreating = 4,

        DeleteRequested = 5,

        DeleteInProgress = 6,

        DeletedSuccessfully = 7,

        ErrorDeleting = 8,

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

        Scheduled = 20,

        WaitingForApproval = 21,

        /// <summary>
        /// Names the VM, backup-schedule and resource-config paths use for the statuses above.
        /// </summary>
        PendingApproval = WaitingForApproval,
        /// <summary>
        /// Each name from here to CallStarted is an alias: RunScript is 1, Creating and InProgress
        /// 2, Succeeded and Completed 3, Failed 4, DeletePending 5, Deleting and CallStarted 6,
        /// Deleted 7.
        /// </summary>
        RunScript = CreateRequested,
        Creating = CreateInProgress,
        Succeeded = CreatedSuccessfully,
        Failed = ErrorCreating,
        DeletePending = DeleteRequested,
        Deleted = DeletedSuccessfully,
        Completed = CreatedSuccessfully,
        InProgress = CreateInProgress,
        Deleting = DeleteInProgress,
        /// <summary>
        /// Equals DeleteInProgress (6), so a CallStarted status reads back as a delete in progress.
        /// </summary>
        CallStarted = DeleteInProgress,

        // Statuses the platform operations and services set (each its own value).
        Accepted = 22,
        CallCompletedWithError = 23,
        CallCompletedWithValidData = 24,
        CompletedWithError = 25,
        CreateError = 26,
        DeleteCompleted = 27,
        DeleteError = 28,
        DeleteFailed = 29,
        DeleteSuccess = 30,
        Discovered = 31,
        Dropped = 32,
        Enabled = 33,
        Error = 34,
        Existing = 35,
        FailedDeleting = 36,
        FailingWillRetry = 37,
        Failure = 38,
        InDelete = 39,
        JobActive = 40,
        JobInactive = 41,
        JobNotScheduled = 42,
        JobRunning = 43,
        Missing = 44,
        NeedToRetry = 45,
        OperationFailed = 46,
        OperationInProgress = 47,
        OperationWaiting = 48,
        Passed = 49,
        Pending = 50,
        PendingConfigure = 51,
        PendingDeploy = 52,
        PendingRemove = 53,
        PendingRescheduled = 54,
        PermissionFailure = 55,
        PowerOffAndDeleteVMInProgress = 56,
        Queued = 57,
        Ready = 58,
        ReadyForExecution = 59,
        ReconfigureVMFailed = 60,
        Remove = 61,
        Started = 62,
        Success = 63,
        Successful = 64,
        TimedOut = 65,
        VMCreationCompleted = 66,
        VMCreationFailed = 67,
        VMCreationInProgress = 68,
        ValidatimgNetworkSettings = 69,
        ValidationFailed = 70,
        /// <summary>
        /// A new status needs a number above 71; reusing a number already taken turns the new name
        /// into an alias.
        /// </summary>
        Blocked = 71
    }
}
