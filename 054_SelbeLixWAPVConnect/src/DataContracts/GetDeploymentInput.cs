namespace SelbeLix.WAP.VConnect.DataContracts
{ 
    /// <summary>
    /// Identifies one deployment request within a subscription.
    /// </summary>
    public class GetDeploymentInput
    {
        public string SubscriptionId { get; set; }

        public int DeploymentRequestId { get; set; }
    }
}
