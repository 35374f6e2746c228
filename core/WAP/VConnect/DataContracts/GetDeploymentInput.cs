/*
 * Holds the filters for looking up deployments or deployment requests: subscription, request id,
 * user, operation type and status.
 */
namespace SelbeLix.WAP.VConnect.DataContracts
{ 
    public class GetDeploymentInput
    {
        public string SubscriptionId { get; set; }

        public int DeploymentRequestId { get; set; }

        public string UserId { get; set; }

        // "deployment" lists deployment requests, anything else deployments.
        public string OperationType { get; set; }

        public string DeploymentStatus { get; set; }
    }
}
