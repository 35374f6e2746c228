/*
 * Holds the core message constants of the Resources partial class. They cover scheduled-task
 * errors, operation timeouts, runspace lookups, invalid script input, quota checks, VM removal and
 * connection-type lookups. Most are format strings whose placeholders the caller fills with
 * string.Format.
 */
namespace SelbeLix.WAP.Common
{
    /// <summary>
    /// The library's message strings (its resource table was not part of the source).
    /// </summary>
    internal static partial class Resources
    {
        /// <summary>
        /// {0} takes the message and {1} the error details, which start on a new line after
        /// "Error--&gt;".
        /// </summary>
        internal const string ScheduledTaskBase_Log_ErrorInProcessing = "Error during processing: {0}.\nError-->\n{1}";
        /// <summary>
        /// {0} takes the duration and {1} the reason. Combined with the next constant, this gives
        /// "Operation timed out after 00:05:00: the execution did not complete in time.".
        /// </summary>
        internal const string ExecutionResult_Error_Format_ExecutionTime = "Operation timed out after {0}: {1}";
        internal const string ExecutionResult_Error_ExecutionTimedOut = "the execution did not complete in time.";
        /// <summary>
        /// Same text as the next constant; the next one adds a detail in {1}.
        /// </summary>
        internal const string ScriptClient_Error_UnableToRetrieveRunspac = "Unable to retrieve a runspace for {0}.";
        internal const string ScriptClient_Error_UnableToRetrieveRunspaceWithDetail = "Unable to retrieve a runspace for {0}: {1}";
        internal const string ScriptClient_RunScript_InvalidArgument = "The script to run is not a file or text script.";
        internal const string Quota_Subscription_Error = "The quota plan is assigned to a subscription and cannot be deleted.";
        internal const string Failed = "Failed: {0}";
        internal const string VMTemplateIdNotProvided = "No VM template was given.";
        internal const string QuotaConsumedForTheSubscription = "The quota of the subscription is used up: {0}";
        internal const string VMResourceIsBeingNotSafeToRemove = "The VM is busy with another operation and can't be removed now.";
        /// <summary>
        /// This text has no placeholder and a trailing space, so the connection type is
        /// concatenated after it.
        /// </summary>
        internal const string Create_connection_error = "No VM controller for the connection type ";
        /// <summary>
        /// {0} takes the connection type and {1} the connection.
        /// </summary>
        internal const string ConnectionManager_no_tenant_VM_controller_for_connection_type__0__in_connection__1_ = "No tenant VM controller for connection type {0} in connection {1}.";
    }
}
