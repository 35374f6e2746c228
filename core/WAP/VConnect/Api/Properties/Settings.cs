/*
 * Defines fixed strings for the deployment-request actions. Log method names and a success text
 * are properties of one shared Settings instance, and user-facing messages are constants of
 * Resource.
 */
namespace SelbeLix.WAP.VConnect.Api.Properties
{
    /// <summary>The API's settings the deployment-request actions log under (TenantController.RequestActionsAndAttachments).</summary>
    internal sealed class Settings
    {
        /// <summary>
        /// Created once, when the type is first used. Each property returns the same literal on
        /// every read, so none of these values can change at run time.
        /// </summary>
        public static Settings Default { get; } = new Settings();

        public string General_Success => "Success";
        public string LogMethod_ApproveDeploymentRequest => "ApproveDeploymentRequest";
        public string LogMethod_DenyDeploymentRequest => "DenyDeploymentRequest";
        public string LogMethod_EditDeploymentRequest => "EditDeploymentRequest";
        public string LogMethod_CloseDeploymentRequest => "CloseDeploymentRequest";
    }

    /// <summary>Messages of the deployment-request actions (TenantController.RequestActionsAndAttachments).</summary>
    internal static class Resource
    {
        internal const string ApproveDeploymentMessage = "The deployment request was approved.";
        /// <summary>
        /// The error texts carry one {0} placeholder for string.Format. The approve and deny
        /// messages and the attachment subject have no placeholder.
        /// </summary>
        internal const string ApproveDeploymentError = "Approving the deployment request failed: {0}";
        internal const string DenyDeploymentMessage = "The deployment request was denied.";
        internal const string DenyDeploymentError = "Denying the deployment request failed: {0}";
        internal const string CloseDeploymentError = "Closing the deployment request failed: {0}";
        internal const string AddAttachmentSubject = "A document was attached to the request";
    }
}
