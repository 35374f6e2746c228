/*
 * Returns the outcome of creating a deployment request: the new request's id, plus an optional
 * form id and workflow instance id.
 */
using SelbeLix.WAP.VConnect.DataContracts.WorkFlowOperations;
using System;


namespace SelbeLix.WAP.VConnect.DataContracts

{
    public class CreateDeploymentRequestResult
    {
        public long DeploymentRequestId { get; set; }
        public long? RequestFormId { get; set; }
        public Guid? WorkflowInstanceId { get; set; }

        public CreateDeploymentRequestResult() { }
    }
}
