using System;
using Newtonsoft.Json;
using SelbeLix.Operations.Common;
using SelbeLix.Operations.Persistence.Sql;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.License;
using SelbeLix.WAP.VConnect.Common;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.WorkFlowOperations;
using SelbeLix.WAP.VConnect.Persistence.Sql.Data.Workflows;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;

namespace SelbeLix.WAP.VConnect.Api.Controllers
{
    /// <summary>
    /// The tenant operations that go through an approval workflow: whether an operation does, its
    /// licence and quota check, and the request that waits for approval in its place.
    /// </summary>
    public abstract partial class AdminTenantCommonController
    {
        /// <summary>
        /// Returns true only when both the workflow-operation setting and the request-management
        /// setting are on, and the named operation exists with a positive Id and is enabled.
        /// </summary>
        public bool IsWorkFlowOperationEnabled(string operationName)
        {
            using (var context = GetDataContext())
            {
                if (context.IsWorkflowOperationsEnabled() && context.IsRequestManagementWorkflowsEnabled())
                {
                    WorkFlowOperation workFlowOperation = context.GetWorkFlowOperationByName(operationName);

                    // An Id of 0 or less is treated as not configured. A null result from the
                    // lookup would throw rather than return false.
                    return workFlowOperation.WorkFlowOperationId > 0 && workFlowOperation.IsEnabled;
                }
                
                return false;
            }
        }

        /// <summary>
        /// The VM's platform must be licensed, and the compute instance and new VMs asked for must
        /// fit the subscription's quota.
        /// </summary>
        protected void CheckFeatureLicenseAndSubscriptionQuota(string subscriptionId, IVMConfigData vmConfig, int newVmCount, int computeInstanceId, int vmConfigId)
        {
            using (var context = GetDataContext())
            {
                vmConfig = vmConfig ?? GetVMConfigOrThrow(subscriptionId, vmConfigId, context);
                VConnectLicenseManager.CheckFeatureLicenseViolations(VConnectConstants.ProductFeatures[vmConfig.ConnectionType]);

                var computeInstance = computeInstanceId != 0 ? context.GetComputeInstance(computeInstanceId) : null;
                string message;
                if (!context.GetSubscriptionQuotaUsage(subscriptionId).IsWithinLimits(computeInstance?.CPUCores ?? 0, computeInstance?.MemoryMB ?? 0, newVmCount, 0, out message))
                {
                    throw new SelbeLixOpError(string.Format(Service.ErrorMessages.SubscriptionQuota.WarningLimitsExceeded, message));
                }
            }
        }

        /// <summary>
        /// Saves the operation and its input as a request waiting for approval on the VM's resource
        /// group, in place of running it now.
        /// </summary>
        protected WorkFlowOperationResultOut CreateWorkFlowOperationRequest(string subscriptionId, object input, string operationName, int vmConfigId, string message = null)
        {
            using (var context = GetDataContext())
            {
                var vmConfig = GetVMConfigOrThrow(subscriptionId, vmConfigId, context);
                var request = new DeploymentRequestData
                {
                    Name = operationName,
                    SubscriptionId = subscriptionId,
                    DeploymentTemplateJson = JsonConvert.SerializeObject(input),
                    Status = DeploymentRequestStatus.WaitingForApproval,
                    Type = RequestType.WorkFlowOperationRequest,
                    ResourceGroupId = vmConfig.ResourceGroupId,
                    CreatedBy = CurrentUserName,
                    CreatedDateTime = DateTime.UtcNow,
                    Message = message
                };
                context.DeploymentRequests.Add(request);
                context.SaveChanges();
                return new WorkFlowOperationResultOut { IsSuccess = true, Message = operationName, Result = request.Id, ResultJson = JsonConvert.SerializeObject(request.Id) };
            }
        }
    }
}
