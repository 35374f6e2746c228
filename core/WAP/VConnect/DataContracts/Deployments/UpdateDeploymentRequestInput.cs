using SelbeLix.Operations.Common;

namespace SelbeLix.WAP.VConnect.DataContracts.Deployments
{
    /// <summary>
    /// A deployment request's new status and the message put in front of its earlier ones.
    /// </summary>
    public class UpdateDeploymentRequestInput
    {
        public long DeploymentRequestId { get; set; }
        public DeploymentRequestStatus Status { get; set; }
        public string Message { get; set; }
    }
}
