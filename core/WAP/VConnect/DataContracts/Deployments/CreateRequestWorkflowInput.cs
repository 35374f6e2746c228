using System.Collections.Generic;

namespace SelbeLix.WAP.VConnect.DataContracts.Deployments
{
    /// <summary>
    /// What the request management workflow's form is built from for one deployment request.
    /// </summary>
    public class CreateRequestWorkflowInput
    {
        public string SubscriptionId { get; set; }
        public long WorkflowDefinitionId { get; set; }
        public long DeploymentRequestId { get; set; }
        public string DeploymentRequestName { get; set; }
        public string ResourceGroupName { get; set; }
        public string UserId { get; set; }
        public string ComputeInstanceDetais { get; set; }
        public string EstimatedTotalCost { get; set; }
        public List<SelbeLix.WAP.Common.ParamVal> CustomParameters { get; set; }
    }
}
