/*
 * Adds message constants to the shared Resources partial class. The nested Agent class holds texts
 * for lookups of deployment requests, VM configurations, deployment templates and parameters. The
 * top-level texts cover workflow cancelling, approval call logs, request form status updates and
 * missing deployment requests or resource groups. The nested Tenant class holds a missing-template
 * text. All of them are const, so their values are copied into each using site at compile time.
 */
namespace SelbeLix.WAP.Common
{
    internal static partial class Resources
    {
        /// <summary>Messages of the request parameter lookups (AdminTenantCommonController.RequestParamsAndConverters).</summary>
        internal static class Agent
        {
            /// <summary>
            /// The Agent messages have no placeholders, so callers use them exactly as written.
            /// </summary>
            internal const string NoDeploymentRequest = "No deployment request was found for this id.";
            internal const string NoVMConfigurationBasedOnId = "No VM configuration was found for this id.";
            internal const string NoDeploymentTemplateBasedonProduct = "No deployment template was found for the VM's template.";
            internal const string RetrievedDeploymentParamsFromDB = "The deployment parameters were read from the database.";
        }

        // Prompts, request forms and resource group deployments (AdminTenantCommonController.ApprovalActions).
        internal const string AuthCancelWorkflowErr = "Only the user who submitted the request can cancel its workflow.";
        /// <summary>
        /// The text has two placeholders: {0} ends the first line and {1} follows the \n on a line
        /// of its own. Formatting with "timeout" and "detail" gives "Cancelling the workflow
        /// failed: timeout", then "detail".
        /// </summary>
        internal const string CancelWorkflowErr = "Cancelling the workflow failed: {0}\n{1}";
        internal const string IncorrectSelectionErr = "The response was not accepted: {0}";
        internal const string CallLogMessageAccept = "Accepted";
        internal const string CallLogMessageReject = "Rejected";
        /// <summary>
        /// Formatting with CallLogMessageAccept gives "Approval request Accepted.", and with
        /// CallLogMessageReject gives "Approval request Rejected.".
        /// </summary>
        internal const string CallLogMessage = "Approval request {0}.";
        internal const string requestFormNotFound = "Request form {0} was not found.";
        /// <summary>
        /// {0} fills the form reference in the sentence.
        /// </summary>
        internal const string updateWipError = "Request form {0} is still submitted; its status cannot be changed.";
        internal const string UpdateRequestFormInProgress = "Updating the request form status.";
        internal const string UpdateWipRequestFormSuccess = "The request form status was updated.";
        /// <summary>
        /// This text has no placeholder and ends in ": ", so the error text is meant to be
        /// concatenated after it.
        /// </summary>
        internal const string updateWipFormError = "Updating the request form status failed: ";
        internal const string DeploymentRequestNotFound = "Deployment request {0} was not found.";
        internal const string ResourceGroupNotFound = "Resource group {0} was not found.";

        internal static class Tenant
        {
            internal const string ResourceTemplateNotAvailable = "The resource template of this request is not available.";
        }
    }
}
