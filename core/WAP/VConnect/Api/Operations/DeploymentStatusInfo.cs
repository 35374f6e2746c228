using SelbeLix.Operations.Common;

namespace SelbeLix.WAP.VConnect.Api.Operations
{
    /// <summary>
    /// One deployment linked to a bulk deployment and its last read status.
    /// </summary>
    public class DeploymentStatusInfo
    {
        public DeploymentStatusInfo()
        {
        }

        public DeploymentStatusInfo(long deploymentId)
        {
            DeploymentId = deploymentId;
        }

        public long DeploymentId { get; set; }

        public DeploymentStatus Status { get; set; }
    }
}
