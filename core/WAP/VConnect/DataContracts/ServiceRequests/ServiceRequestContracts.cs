using System;
using System.Collections.Generic;
using ParamVal = SelbeLix.WAP.Common.ParamVal;

namespace SelbeLix.WAP.VConnect.DataContracts.ServiceRequests
{
    /// <summary>
    /// A service request to create: the resource command (or workflow) it runs, on which
    /// connection and resource group.
    /// </summary>
    public class ServiceRequestInput
    {
        public string Name { get; set; }
        public int CommandId { get; set; }
        public int ConnectionId { get; set; }
        public long WorkflowDefinitionId { get; set; }
        public string ResourceGroupName { get; set; }
        public SelbeLix.WAP.Common.ParameterValues ParamValues { get; set; }
    }

    /// <summary>
    /// The deployment request (and request form, workflow instance, attachment) a service
    /// request created.
    /// </summary>
    public class CreateServiceRequestResult
    {
        public long DeploymentRequestId { get; set; }
        public long? RequestFormId { get; set; }
        public Guid? WorkflowInstanceId { get; set; }
        public RequestFormAttachment Attachment { get; set; }
    }

    /// <summary>
    /// The tenant's parameter values for a service request.
    /// </summary>
    public class ServiceRequestTenantParamsInput
    {
        public long ServiceRequestId { get; set; }
        public int CommandId { get; set; }
        public int ConnectionId { get; set; }
        public List<ParamVal> TenantParameters { get; set; }
    }

    /// <summary>
    /// How many deployment requests a subscription has, and how many deployments run or failed.
    /// </summary>
    public class ServiceRequestsCount
    {
        public int DeploymentRequestCount { get; set; }
        public int RunningDeploymentsCount { get; set; }
        public int FailedDeploymentsCount { get; set; }
    }
}
