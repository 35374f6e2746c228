/*
 * Serves admin Web API actions over deployments and deployment requests. It lists deployments and
 * their operations, retries, force-retries, pauses, approves and cancels them, and drives the
 * request-approval workflow of requests, prompts and request forms. Most data actions first check
 * the database setting through RepositoryFactory and bail out with an empty result, null or
 * nothing when it fails. Most request-management actions check the feature license instead. Direct
 * edits use a data context opened per call and committed with SaveChanges, retries go through a
 * lazily built SQL operations repository, and many actions simply delegate to the shared base
 * controller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using SelbeLix.Operations.Common;
using SelbeLix.Operations.Persistence.Sql;
using SelbeLix.WAP.Billing.ApiClient;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.Controllers;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.Api.Engine;
using SelbeLix.WAP.VConnect.Api.License;
using SelbeLix.WAP.VConnect.Api.Models;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.Deployments;
using SelbeLix.WAP.VConnect.DataContracts.RequestManagement;
using SelbeLix.WAP.VConnect.DataContracts.ResourceTemplates;
using SelbeLix.WAP.VConnect.DataContracts.VM;
using SelbeLix.WAP.VConnect.Persistence.Sql.Data;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using Microsoft.WindowsAzure.Management.Models;
using Newtonsoft.Json;
using Query = Microsoft.WindowsAzure.Management.Models.Query;
using ResourceGroupData = SelbeLix.WAP.VConnect.Persistence.Sql.Data.ResourceGroups.ResourceGroupData;
using VMConfigOut = SelbeLix.WAP.VConnect.DataContracts.Deployments.VMConfigOut;
using SelbeLix.WAP.VConnect.Common.Service;
using SelbeLix.WAP.VConnect.Common.Operations;
using SelbeLix.WAP.VConnect.DataContracts.Roles;
using Trisul.Workflows.Contracts.Models.RequestForm;
using Trisul.Workflows.Contracts.Models.RequestManagement;
using Trisul.Workflows.RequestManagement.Data.Approval;
using Trisul.Workflows.RequestManagement.Data.Submission;
using WebAPI.OutputCache;

namespace SelbeLix.Api.Controllers
{
    /// <summary>
    /// Admin-side controller; its direct edits to deployments, operations, VM configs and requests
    /// are made through short-lived data contexts, and retries go through the cached repository
    /// below.
    /// </summary>
    public class DeploymentsController : AdminTenantCommonController
    {
        /// <summary>
        /// Created on first use by GetSqlOperationsRepository and then reused for the rest of this
        /// controller instance's lifetime.
        /// </summary>
        private SqlOperationsRepository _sqlOperationsRepository;
        /// <summary>
        /// Created on first use by GetDeploymentDataService on top of the same cached repository
        /// instance.
        /// </summary>
        private DeploymentDataService _deploymentDataService;

        public DeploymentsController() : base(true)
        {
        }

        private SqlOperationsRepository GetSqlOperationsRepository()
        {
            // The null-coalescing assignment builds the repository from RepositoryFactory only on
            // the first call; every later call in this instance returns that same object.
            return _sqlOperationsRepository ?? (_sqlOperationsRepository = new SqlOperationsRepository(RepositoryFactory));
        }

        private DeploymentDataService GetDeploymentDataService()
        {
            // Reuses GetSqlOperationsRepository, so the data service and the retry actions share
            // one repository instance within a request.
            return _deploymentDataService ?? (_deploymentDataService = new DeploymentDataService(GetSqlOperationsRepository()));
        }

        [HttpPost]
        [ActionName("CreateVmDeployment")]
        public VMConfigOut CreateVmDeployment(AdminDeployVmInput input)
        {
            // The connection type from the input selects which product feature to check; this runs
            // before the provider is resolved, so a license violation stops the call before any VM
            // configuration work starts.
            VConnectLicenseManager.CheckFeatureLicenseViolations(VConnectConstants.ProductFeatures[input.VmConfigInput.ConnectionType]);

            // The provider is chosen per connection id, so the same action can target whichever
            // connection the input names.
            var provider = ConnectionManager.GetTenantVMController(RepositoryFactory, input.VmConfigInput.ConnectionId);
            var userName = SelbeLixApi.GetCurrentUserName(HttpContext.Current);
            // The template parameter values go through the base controller's PowerShell input
            // check before CreateVmConfig sees them.
            CheckInputParamsForSafePowerShellUse(input.VmConfigInput.TemplateParamValues);

            // The provider receives the subscription, the current user's name, the VM config input
            // and the operations template JSON; its result is wrapped in a VMConfigOut for the
            // response.
            return new VMConfigOut(provider.CreateVmConfig(input.SubscriptionId, userName, input.VmConfigInput, input.OperationsTemplateJson));
        }


        [HttpGet]
        [ActionName("Deployments")]
        public QueryResult<DeploymentInfoOut> GetDeployments([FromUri]Query gridOptions, string timestampValue)
        {
            // When the database setting fails, a new, unfilled QueryResult is returned rather than
            // null, so grid callers still get an object.
            if (!RepositoryFactory.ValidateDbSetting()) return new QueryResult<DeploymentInfoOut>();
            // Paging, filtering and the timestamp cut-off are applied by the data service; this
            // method only maps the returned rows.
            var deploymentData = GetDeploymentDataService().GetAllDeployments(gridOptions, timestampValue);

            var result = new QueryResult<DeploymentInfoOut>();
            var deploymentInfoOuts = new List<DeploymentInfoOut>();
            foreach (var deployment in deploymentData.items)
            {
                // Name and DisplayName both come from DeploymentName. SpecifyKind only marks
                // CreatedOn as UTC without shifting its ticks, while start and completed times go
                // through the UI adjustment. OwnerId is exposed as Subscription_Id.
                var deploymentResult = new DeploymentInfoOut
                {
                    Name = deployment.DeploymentName,
                    DisplayName = deployment.DeploymentName,
                    DeploymentId = deployment.DeploymentId,
                    ResourceId = deployment.ResourceId,
                    ResourceName = deployment.ResourceName,
                    ResourceType = deployment.ResourceType,
                    StartTime = deployment.StartTime.AdjustDateTimeForUI(),
                    CompletedTime = deployment.CompletedTime.AdjustDateTimeForUI(),
                    Status = deployment.Status.ToString(),
                    CreatedOn = DateTime.SpecifyKind(deployment.CreatedOn, DateTimeKind.Utc),
                    Message = deployment.Message,
                    Exception = deployment.Exception,
                    AgentId = deployment.AssignedAgentId,
                    Subscription_Id = deployment.OwnerId
                };
                deploymentInfoOuts.Add(deploymentResult);
            }

            // The totals are copied from the data service rather than counted here, so paging
            // reflects the whole query and not just this page's items.
            result.items = deploymentInfoOuts;
            result.totalCount = deploymentData.totalCount;
            result.filteredTotalCount = deploymentData.filteredTotalCount;

            return result;
        }

        [HttpGet]
        [ActionName("GetDeployment")]
        public DeploymentInfoOut GetDeployment(long deploymentId)
        {
            // Returns null, not an empty object, when the database setting fails.
            if (!RepositoryFactory.ValidateDbSetting()) return null;
            var deploymentInfo = GetDeploymentDataService().GetDeployment(deploymentId);

            // Mapping is left to the base helper CreateDeploymentInfoOut, which is also used by
            // GetAllDeployments and DeployApprovedDeploymentRequest.
            return CreateDeploymentInfoOut(deploymentInfo);
        }


        [HttpGet]
        [ActionName("GetAllDeployments")]
        public QueryResult<DeploymentInfoOut> GetAllDeployments(int days = -7)
        {
            // An unfilled QueryResult is returned when the database setting fails, matching
            // GetDeployments.
            if (!RepositoryFactory.ValidateDbSetting()) return new QueryResult<DeploymentInfoOut>();
            var deploymentData = GetDeploymentDataService().GetAllAvailableDeployments(days);

            var result = new QueryResult<DeploymentInfoOut>();
            var deploymentInfoOuts = new List<DeploymentInfoOut>();
            foreach (var deployment in deploymentData.items)
            {
                // Each row is mapped through the shared base helper instead of the inline mapping
                // used in GetDeployments.
                var deploymentResult = CreateDeploymentInfoOut(deployment);
                deploymentInfoOuts.Add(deploymentResult);
            }

            result.items = deploymentInfoOuts;
            result.totalCount = deploymentData.totalCount;
            result.filteredTotalCount = deploymentData.filteredTotalCount;

            return result;
        }

        [HttpGet]
        [ActionName("GetOperations")]
        public List<OperationInfoOut> GetOperations(int deploymentId)
        {
            // Returns null rather than an empty list when the database setting fails.
            if (!RepositoryFactory.ValidateDbSetting()) return null;
            var result = new List<OperationInfoOut>();
            // The context is disposed when the block ends; ToList below runs the query fully
            // before mapping starts, so nothing is read lazily after disposal.
            using (var context = GetDataContext())
            {
                // Sorted by Order, then by CompletedTime within equal Order values. For example,
                // two operations with Order 2 that completed at 10:05 and 10:01 come out as 10:01
                // first.
                foreach (var operation in context.Operations.Where(o => o.DeploymentId == deploymentId)
                    .OrderBy(o => o.Order).ThenBy(o => o.CompletedTime).ToList())
                {
                    // OperationLabel is shown when it is non-null, even if empty; only a null
                    // label falls back to OperationName. The enum statuses are returned as their
                    // names.
                    var operationInfoOut = new OperationInfoOut
                    {
                        DeploymentId = operation.DeploymentId,
                        OperationId = operation.OperationId,
                        OperationName = operation.OperationLabel ?? operation.OperationName,
                        StartTime = operation.StartTime.AdjustDateTimeForUI(),
                        CompletedTime = operation.CompletedTime.AdjustDateTimeForUI(),
                        PercentComplete = operation.PercentComplete,
                        ResultStatus = operation.ResultStatus.ToString(),
                        ResultMessage = operation.ResultMessage,
                        ResultException = operation.ResultException,
                        RetryCount = operation.RetryCount,
                        ExecutionStatus = operation.ExecutionStatus.ToString(),
                        HostOutput = operation.HostOutput,
                        ResultDataJson = operation.ResultDataJson,
                        ParentOperationId = operation.ParentOperationId
                    };
                    result.Add(operationInfoOut);
                }
            }

            return result;
        }

        [HttpPost]
        [ActionName("RetryDeployment")]
        public void RetryDeployment(long id)
        {
            // When the database setting fails, nothing is retried and no error is raised.
            if (!RepositoryFactory.ValidateDbSetting()) return;
            // The repository resets the deployment for retry first; the deployment is then
            // reloaded so the status check below sees the state after that reset.
            GetSqlOperationsRepository().RetryDeployment(id);
            var deploymentInfo = GetSqlOperationsRepository().GetDeployment(id);
            // A deployment canceled by the user gets only the repository reset; its VM config and
            // request are left untouched.
            if (deploymentInfo.Status == DeploymentStatus.CanceledByUser) return;
            // The resource type picks the branch. A VM deployment updates its VM config, a service
            // request retries its failed sub-deployment, and any other type only gets the
            // repository reset plus an empty SaveChanges.
            var resourceType = deploymentInfo.ResourceType;
            using (var context = GetDataContext())
            {
                if (resourceType == OperationConstants.VmResourceType)
                {
                    // For VM deployments, ResourceId holds the VM config id as a string;
                    // Int32.Parse throws a FormatException if it is not a number.
                    var vmConfigId = Int32.Parse(deploymentInfo.ResourceId);
                    VMConfigData data = context.VMConfigDatas.Find(vmConfigId);
                    // Marks the VM config as Configuring with a Pending operation so it shows as
                    // being redeployed, and records RetryDeployment as its last operation.
                    data.CurrentState = ResourceConfigState.Configuring;
                    data.OperationStatus = ResourceConfigOperationStatus.Pending;
                    context.UpdateVMConfigLastOperation(data, AdminTenantCommonController.RetryDeployment);

                    //Invalidate subscription's vmconfig cache
                    SubscriptionConfigUpdater.InvalidateVMConfigCache(data.SubscriptionId);

                    //Added Email Notification while retry deployment
                    if (VConnectLicenseManager.IsFeatureEnabled(VConnectConstants.RequestManagementServiceFeature) &&
                        context.IsRequestManagementWorkflowsEnabled())
                    {
                        // The resubmit email goes only when the request-management feature is
                        // licensed and the workflows are enabled in this database. It uses the VM
                        // name and config id under the "deployment.resubmit" template key.
                        var deploymentRequestEmailNotificationHelper = new DeploymentRequestEmailNotificationHelper();
                        deploymentRequestEmailNotificationHelper.SendEmailTo(deploymentInfo.OwnerEmailId,
                            data.VMName, data.Id, "deployment.resubmit");
                    }
                }
                else if (resourceType == OperationConstants.ServiceRequestResourceType)
                {
                    // Retries the failed child VM role deployment first; that recursive
                    // RetryDeployment opens and commits its own context.
                    RetryFailedSubDeployment(context, id);
                    // A DeploymentRequestId of 0 means no linked request. Nothing has been changed
                    // on this context yet, so returning before SaveChanges loses nothing.
                    if (deploymentInfo.DeploymentRequestId == 0) return;
                    var request = context.DeploymentRequests.FirstOrDefault(d => d.Id == deploymentInfo.DeploymentRequestId);
                    // The linked request goes back to Approved so it reads as in progress again
                    // after the retry.
                    request.Status = DeploymentRequestStatus.Approved;

                    //Added Email Notification while retry deployment
                    if (VConnectLicenseManager.IsFeatureEnabled(VConnectConstants.RequestManagementServiceFeature) &&
                        context.IsRequestManagementWorkflowsEnabled())
                    {
                        // Sends the same resubmit notice as the VM branch, here naming the request
                        // and its id, under the same licensing and workflow conditions.
                        var deploymentRequestEmailNotificationHelper = new DeploymentRequestEmailNotificationHelper();
                        deploymentRequestEmailNotificationHelper.SendEmailTo(deploymentInfo.OwnerEmailId, request.Name,
                            request.Id, "deployment.resubmit");
                    }
                }

                // One SaveChanges commits either the VM config changes or the request status
                // change made above.
                context.SaveChanges();
            }
        }

        [ActionName("GetDeploymentData")]
        [HttpPost]
        public List<DeploymentInfoOut> GetDeploymentData(GetDeploymentInput input)
        {
            // Delegates unchanged to the base controller, which builds the list from the input.
            return base.GetDeploymentData(input);
        }

        [HttpPost]
        [ActionName("ForceRetryOperation")]
        public void ForceRetryDeployment(ForceRetryOpInput input)
        {
            // When the database setting fails, nothing is retried and no error is raised.
            if (!RepositoryFactory.ValidateDbSetting()) return;
            // The repository force-retries the chosen operation of the deployment using the
            // requested force-retry type; the deployment is then reloaded to read its status.
            GetSqlOperationsRepository().ForceRetryOperation(input.DeploymentId, input.OperationId, input.ForceRetryOpsType);
            var deploymentInfo = GetSqlOperationsRepository().GetDeployment(input.DeploymentId);
            if (deploymentInfo.Status == DeploymentStatus.CanceledByUser) return;
            // Only VM deployments have a VM config to reset; canceled or non-VM deployments keep
            // just the repository-level retry.
            if (deploymentInfo.ResourceType != OperationConstants.VmResourceType) return;
            using (var context = GetDataContext())
            {
                // Same VM config reset as in RetryDeployment: parse ResourceId as the config id,
                // mark it Configuring and Pending, and record RetryDeployment as the last
                // operation.
                var vmConfigId = Int32.Parse(deploymentInfo.ResourceId);
                VMConfigData data = context.VMConfigDatas.Find(vmConfigId);
                data.CurrentState = ResourceConfigState.Configuring;
                data.OperationStatus = ResourceConfigOperationStatus.Pending;
                context.UpdateVMConfigLastOperation(data, AdminTenantCommonController.RetryDeployment);

                //Invalidate subscription's vmconfig cache
                SubscriptionConfigUpdater.InvalidateVMConfigCache(data.SubscriptionId);

                // Commits the VM config change after the subscription's cache has been
                // invalidated.
                context.SaveChanges();
            }
        }

        [HttpPost]
        [ActionName("PauseDeployment")]
        public void PauseDeployment(int id)
        {
            if (!RepositoryFactory.ValidateDbSetting()) return;
            using (var context = GetDataContext())
            {
                // Include loads the operations in the same query so the loop below works on
                // tracked entities. SingleOrDefault throws if more than one deployment shares the
                // id.
                var deployment = context.Deployments.Include("Operations").SingleOrDefault(o => o.DeploymentId == id);
                if (deployment == null)
                {
                    throw new ApplicationException(string.Format(
                        "Failed to Pause Deployment. Deployment Id:{0} is not found", id));
                }
                // Only Queued operations become Paused; running, completed or failed operations
                // keep their status.
                deployment.Status = DeploymentStatus.Paused;

                var operations = deployment.Operations;
                foreach (var operationData in operations)
                {
                    if (operationData.ExecutionStatus == OperationExecutionStatus.Queued)
                    {
                        operationData.ExecutionStatus = OperationExecutionStatus.Paused;
                    }
                }
                // Commits the deployment status and all operation changes together.
                context.SaveChanges();
            }
        }

        [ActionName("ApproveDeployment")]
        [HttpPost]
        public void ApproveDeployment(int id)
        {
            if (!RepositoryFactory.ValidateDbSetting()) return;
            using (var context = GetDataContext())
            {
                // Operations are loaded eagerly because the approval step is picked from them
                // below.
                var deployment = context.Deployments.Include("Operations").SingleOrDefault(o => o.DeploymentId == id);
                if (deployment == null)
                {
                    throw new ApplicationException(string.Format(
                        "Failed to Pause Deployment. Deployment Id:{0} is not found", id));
                }
                // The deployment resumes as Running and its message records the admin approval.
                deployment.Status = DeploymentStatus.Running;
                deployment.Message = AdminTenantCommonController.ApprovedByAdmin;
                // The operation with Order 1 is treated as the approval step and marked Completed
                // at 100 percent; if several share Order 1, the first in the loaded collection is
                // used.
                var wfs = deployment.Operations.FirstOrDefault(f => f.Order == 1);
                wfs.ResultMessage = AdminTenantCommonController.ApprovedByAdmin;
                wfs.ExecutionStatus = OperationExecutionStatus.Completed;
                wfs.PercentComplete = 100;
                context.SaveChanges();
            }
        }



        [HttpPost]
        [ActionName("CancelDeployment")]
        public void CancelDeployment(int id)
        {
            if (!RepositoryFactory.ValidateDbSetting()) return;
            using (var context = GetDataContext())
            {
                // Operations are loaded with the deployment so their statuses can be changed in
                // the same save.
                var deploymentData = context.Deployments.Include("Operations").SingleOrDefault(o => o.DeploymentId == id);
                if (deploymentData == null)
                {
                    throw new ApplicationException(string.Format(
                        "Failed to Pause Deployment. Deployment Id:{0} is not found", id));
                }
                // Only operations in Error or Running become CanceledByUser; queued, paused or
                // completed ones keep their status.
                deploymentData.Status = DeploymentStatus.CanceledByUser;

                var operations = deploymentData.Operations;
                foreach (var operationData in operations)
                {
                    if (operationData.ExecutionStatus == OperationExecutionStatus.Error ||
                        operationData.ExecutionStatus == OperationExecutionStatus.Running)
                    {
                        operationData.ExecutionStatus = OperationExecutionStatus.CanceledByUser;
                    }
                }
                // This first save commits the cancellation before the VM config is looked up, so
                // the deployment stays canceled even if the later step fails.
                context.SaveChanges();

                //cancel vmconfig operation
                if (!string.IsNullOrEmpty(deploymentData.ResourceId))
                {
                    // The VM config is found by comparing its id, as a string, with the
                    // deployment's ResourceId; when none matches, only the deployment cancellation
                    // is kept.
                    var vmconfig =
                        context.VMConfigDatas.FirstOrDefault(c => c.Id.ToString() == deploymentData.ResourceId);
                    if (vmconfig != null)
                    {
                        // Desired state Created leaves the config pending configure, and Removed
                        // leaves it pending remove; any other desired state keeps its current
                        // operation status.
                        if (vmconfig.DesiredState == ResourceConfigState.Created)
                            vmconfig.OperationStatus = ResourceConfigOperationStatus.PendingConfigure;

                        if (vmconfig.DesiredState == ResourceConfigState.Removed)
                            vmconfig.OperationStatus = ResourceConfigOperationStatus.PendingRemove;

                        // The current state becomes Unknown because the canceled work may have
                        // stopped partway. The cancel message and a UTC timestamp are recorded.
                        vmconfig.CurrentState = ResourceConfigState.Unknown;
                        vmconfig.LastOperationMessage = AdminTenantCommonController.CancelledByUser;
                        vmconfig.LastConfigUpdatedTime = DateTime.UtcNow;
                        // A second save commits the VM config changes separately from the
                        // deployment cancellation.
                        context.SaveChanges();
                    }   
                }
                
            }
        }

        /// <summary>
        /// Creating a request clears the cached output of this controller's DeploymentRequests
        /// action and the tenant controller's GetDeploymentRequests, so both lists show the new
        /// request.
        /// </summary>
        [HttpPost]
        [InvalidateCacheOutput("DeploymentRequests", typeof(DeploymentsController))]
        [InvalidateCacheOutput("GetDeploymentRequests", typeof(TenantController))]
        public CreateDeploymentRequestResult CreateDeploymentRequest(string subscriptionId, CreateDeploymentRequestInput input)
        {
            // The work is done by the base controller's VM deployment request creation.
            return base.CreateVmDeploymentRequest(subscriptionId, input);
        }

        /// <summary>
        /// Same cache invalidation as CreateDeploymentRequest; this override just forwards all
        /// arguments to the base implementation.
        /// </summary>
        [HttpPost]
        [InvalidateCacheOutput("GetDeploymentRequests", typeof(TenantController))]
        [InvalidateCacheOutput("DeploymentRequests", typeof(DeploymentsController))]
        public override CreateDeploymentRequestResult CreateResourceDeploymentRequest(string subscriptionId, string resourceGroupName, ResourceTemplateImportData resourceTemplateImportData, string deploymentName = null) {
            return base.CreateResourceDeploymentRequest(subscriptionId, resourceGroupName, resourceTemplateImportData, deploymentName);
        }

        [HttpGet]
        [ActionName("DeploymentRequests")]
        public List<DeploymentRequestInfoOut> GetDeploymentRequests(bool isIncludeCompleted = false)
        {
            // An empty list, not null, is returned when the database setting fails.
            if (!RepositoryFactory.ValidateDbSetting())
            {
               return  new List<DeploymentRequestInfoOut>();
            }
            var deploymentRequestInfoOuts = new List<DeploymentRequestInfoOut>();
            using (var context = GetDataContext())
            {
                // With isIncludeCompleted false, only requests in DeployedSuccessfully are left
                // out; denied or failed requests are still listed.
                var deploymentRequests =
                     context.DeploymentRequests
                        .Where(d => isIncludeCompleted || d.Status != DeploymentRequestStatus.DeployedSuccessfully)
                        .ToList();

                foreach (var deploymentRequest in deploymentRequests)
                {
                    // Each request is built inside its own try, so one that fails is logged and
                    // skipped while the rest are still returned.
                    try
                    {
                        // The resource group is loaded with its subscription for the names below;
                        // when no group matches, the null-conditional leaves both names null.
                        var resourceGroupData = context.ResourceGroups.Include("Subscription").FirstOrDefault(r=>r.Id == deploymentRequest.ResourceGroupId);
                        // The request form is looked up with the request's subscription and
                        // creator; RequestFormId stays null when no form is found.
                        var requestForm = GetRequestFormForDeploymentRequestId(context, deploymentRequest.Id, deploymentRequest.SubscriptionId,
                            deploymentRequest.CreatedBy);
                        // The stored template JSON is turned into the template object by the base
                        // helper.
                        var deploymentRequestTemplate =
                            GetDeploymentRequestTemplate(deploymentRequest.DeploymentTemplateJson);
                        var deploymentRequestInfoOut = new DeploymentRequestInfoOut()
                        {
                            Name = deploymentRequest.Name,
                            DeploymentRequestId = deploymentRequest.Id,
                            Subscription_Id = deploymentRequest.SubscriptionId,
                            SubscriptionName = resourceGroupData?.Subscription.SubscriptionName,
                            Status = deploymentRequest.Status.ToString(),
                            RequestType = deploymentRequest.Type,
                            CreatedDateTime = DateTime.SpecifyKind(deploymentRequest.CreatedDateTime, DateTimeKind.Utc),
                            CreatedBy = deploymentRequest.CreatedBy,
                            ResourceGroupId = deploymentRequest.ResourceGroupId,
                            ResourceGroupName = resourceGroupData?.Name,
                            Message = deploymentRequest.Message,
                            MessageDetails = deploymentRequest.MessageDetails,
                            DeploymentTemplate = deploymentRequestTemplate,
                            RequestFormId = requestForm?.Id,
                            Prompts = GetDeploymentRequestPromptInfos(deploymentRequest.Id, deploymentRequest.SubscriptionId)
                        };

                        deploymentRequestInfoOuts.Add(deploymentRequestInfoOut);
                    }
                    catch (Exception e)
                    {
                        // Fatal exceptions are rethrown; any other failure is logged as a warning
                        // with only the request id.
                        if (e.IsFatal()) throw;
                        EventLogLogger.LogWarning(string.Format("Failed to Get DeploymentRequest '{0}' ."
                            , deploymentRequest.Id));
                    }

                }

            }
            return deploymentRequestInfoOuts;
        }


        [HttpGet]
        [ActionName("DeploymentRequests")]
        public DeploymentRequestInfoOut GetDeploymentRequest(long id)
        {
            if(!RepositoryFactory.ValidateDbSetting()) return null;
            using (var context = GetDataContext())
            {
                // Workflows are loaded with the request because the latest workflow supplies the
                // form and instance ids below.
                var deploymentRequest =
                    context.DeploymentRequests.Include("DeploymentRequestWorkflows")
                        .FirstOrDefault(d => d.Id == id);

                // Looks up the resource group and its subscription the same way as the list
                // action.
                var resourceGroupData = context.ResourceGroups.Include("Subscription").FirstOrDefault(r => r.Id == deploymentRequest.ResourceGroupId);

                // Takes the last matching workflow in the loaded collection; with none,
                // RequestWorkflowInstanceId and RequestFormId stay null.
                var deploymentRequestWorkflows = deploymentRequest.DeploymentRequestWorkflows.LastOrDefault(c => c.DeploymentRequestId == id);
                var deploymentRequestTemplate =
                        GetDeploymentRequestTemplate(deploymentRequest.DeploymentTemplateJson);

                // Unlike the list action, CreatedBy and Prompts are not filled here, while the
                // workflow instance id is.
                var deploymentRequestInfoOut = new DeploymentRequestInfoOut()
                    {
                        Name = deploymentRequest.Name,
                        DeploymentRequestId = deploymentRequest.Id,
                        Subscription_Id = deploymentRequest.SubscriptionId,
                        SubscriptionName = resourceGroupData?.Subscription.SubscriptionName,
                        Status = deploymentRequest.Status.ToString(),
                        RequestType = deploymentRequest.Type,
                        CreatedDateTime = DateTime.SpecifyKind(deploymentRequest.CreatedDateTime, DateTimeKind.Utc),
                        ResourceGroupId = deploymentRequest.ResourceGroupId,
                        ResourceGroupName = resourceGroupData?.Name,
                        Message = deploymentRequest.Message,
                        MessageDetails = deploymentRequest.MessageDetails,
                        RequestWorkflowInstanceId = deploymentRequestWorkflows?.RequestWorkflowInstanceId,
                        RequestFormId = deploymentRequestWorkflows?.RequestFormId,
                        DeploymentTemplate = deploymentRequestTemplate
                    };
                return deploymentRequestInfoOut;
            }
        }

        [HttpGet]
        [ActionName("GetDeploymentRequestApprovalData")]
        public List<PromptInfoOut> GetDeploymentRequestApprovalData(long deploymentRequestId)
        {
            // The feature license is checked before the current user is read, so an unlicensed
            // call fails without touching request data.
            VConnectLicenseManager.CheckFeatureValidity(VConnectConstants.RequestManagementServiceFeature);

            var connectedUserInfo = SelbeLixApi.GetCurrentUserInfo(HttpContext.Current);
            // The caller's user id from the HTTP context selects which approval prompts are
            // returned.
            return GetDeploymentRequestApprovalData(deploymentRequestId, connectedUserInfo.UserId);
        }

        [HttpGet]
        [ActionName("GetRequestFormForDeploymentRequestId")]
        public SubmittedRequestFormDetails GetRequestFormForDeploymentRequestId(long deploymentRequestId)
        {
            VConnectLicenseManager.CheckFeatureValidity(VConnectConstants.RequestManagementServiceFeature);
            using (var context = GetDataContext())
            {
                // Null subscription and creator are passed, so the form is found by the request id
                // alone.
                return GetRequestFormForDeploymentRequestId(context, deploymentRequestId, null, null);
            }
        }

        [HttpGet]
        [ActionName("DeploymentRequestPrompts")]
        public List<PromptInfoOut> GetDeploymentRequestPrompts(long id)
        {
            VConnectLicenseManager.CheckFeatureValidity(VConnectConstants.RequestManagementServiceFeature);

            // A null subscription id is passed, so prompts are looked up by the request id alone.
            return GetDeploymentRequestPromptInfos(id, null);
        }

        [HttpGet]
        [ActionName("PendingUserPrompts")]
        public List<PromptInfoOut> GetPendingUserPrompts(string userId, DateTime? fromDateTime,
                                                                         long? startIndex, int? top)
        {
            VConnectLicenseManager.CheckFeatureValidity(VConnectConstants.RequestManagementServiceFeature);

            return base.GetPendingUserPrompts(userId, fromDateTime, startIndex, top);
        }

        [HttpGet]
        [ActionName("AllUserPrompts")]
        public List<PromptInfoOut> GetAllUserPrompts(string userId, DateTime? fromDateTime,
            long? startIndex, int? top)
        {
            VConnectLicenseManager.CheckFeatureValidity(VConnectConstants.RequestManagementServiceFeature);

            // Gets all of the user's prompts through the two-argument overload; a null result is
            // passed straight back.
            IEnumerable<PromptInfoOut> prompts = GetAllUserPrompts(userId, fromDateTime);
            if (prompts == null) return null;
            // The paging is done in memory. For example, startIndex 20 and top 10 return items 20
            // to 29, counting from zero. The long start index is cast to int, and Skip with zero
            // or a negative count skips nothing.
            if (startIndex.HasValue) prompts = prompts.Skip((int)startIndex.Value);
            if (top.HasValue) prompts = prompts.Take(top.Value);
            return prompts.ToList();
        }
        [HttpPost]
        [ActionName("UserPrompts")]
        public DataTablesQueryResult<PromptInfoOut> GetAllUserPrompts(string userId,
            DateTime? fromDateTime, PromptState? state,DataTablesQuery query)
        {
            VConnectLicenseManager.CheckFeatureValidity(VConnectConstants.RequestManagementServiceFeature);

            // The DataTables query and the optional prompt state are handled entirely by the base
            // implementation.
            return base.GetAllUserPrompts(userId, fromDateTime,state, query);
        }

        [HttpGet]
        [ActionName("GetPromptDetails")]
        public PromptInfoOut GetPromptDetails(Guid promptId)
        {
            VConnectLicenseManager.CheckFeatureValidity(VConnectConstants.RequestManagementServiceFeature);

            // Delegates to the base lookup by prompt id after the license check.
            return base.GetPromptDetails(promptId);
        }


        [HttpPost]
        [ActionName("PendingRequestForms")]
        public DataTablesQueryResult<RequestFormOut> GetPendingRequestForms(DateTime fromDateTime, DataTablesQuery query)
        {
            VConnectLicenseManager.CheckFeatureValidity(VConnectConstants.RequestManagementServiceFeature);

            // Pending request forms from fromDateTime onward, paged by the DataTables query, come
            // from the base helper.
            return GetPendingRequests(fromDateTime, query);
        }

        [HttpPost]
        [ActionName("CompletedRequestForms")]
        public DataTablesQueryResult<RequestFormOut> GetCompletedRequestForms(DateTime fromDateTime, DataTablesQuery query)
        {
            VConnectLicenseManager.CheckFeatureValidity(VConnectConstants.RequestManagementServiceFeature);

            // Same as the pending action but for completed request forms.
            return GetCompletedRequests(fromDateTime, query);
        }

        [HttpGet]
        [ActionName("GetPromptRequests")]
        public List<PromptInfoOut> GetPromptRequests(long requestFormId)
        {
            VConnectLicenseManager.CheckFeatureValidity(VConnectConstants.RequestManagementServiceFeature);

            // AsEnumerable moves the mapping into memory, so GetPromptInfoOut runs on each loaded
            // prompt rather than inside the query.
            return GetRmsContext().ManagementDataService.GetPromptRequests(
                        requestFormId).AsEnumerable().Select(GetPromptInfoOut).ToList();
        }

        [HttpGet]
        [ActionName("GetRequestForm")]
        public RequestFormOut GetRequestForm(long requestFormId)
        {
            VConnectLicenseManager.CheckFeatureValidity(VConnectConstants.RequestManagementServiceFeature);

            // The request form comes from the request-management data service and is mapped by the
            // base helper.
            var requestFormData = GetRmsContext().ManagementDataService.GetRequestForm(requestFormId);

            return GetRequestFormOut(requestFormData);
        }

        [HttpGet]
        [ActionName("CompletedUserPrompts")]
        public List<PromptInfoOut> GetCompletedUserPrompts(string userId, DateTime? fromDateTime,
            long? startIndex, int? top)
        {
            VConnectLicenseManager.CheckFeatureValidity(VConnectConstants.RequestManagementServiceFeature);

            return base.GetCompletedUserPrompts(userId, fromDateTime, startIndex, top);
        }

        [HttpPost]
        [ActionName("UpdatePrompt")]
        public PromptInfoOut UpdatePrompt(PromptResponseInput input)
        {
            VConnectLicenseManager.CheckFeatureValidity(VConnectConstants.RequestManagementServiceFeature);
            var connectedUserInfo = SelbeLixApi.GetCurrentUserInfo(HttpContext.Current);
            // The caller's user id is passed on so the prompt response is recorded for the current
            // user.
            return UpdatePrompt(input, connectedUserInfo.UserId);
        }

        [HttpGet]
        [ActionName("PromptRequest")]
        public PromptInfoOut GetPromptRequest(long requestFormId)
        {
            // Unlike the other prompt actions, no license check runs here; GetRmsContext is called
            // and its result is not used before delegating.
            GetRmsContext();

            return base.GetPromptRequest(requestFormId);
        }

        [HttpPost]
        [ActionName("ApproveDeploymentRequest")]
        public DeploymentInfoOut ApproveDeploymentRequest([FromBody] long deploymentRequestId)
        {
            // Unlike deny and update, a failed database setting raises an error here instead of
            // returning silently.
            if (!RepositoryFactory.ValidateDbSetting())
            {
                throw new SelbeLixOpError("Failed to approve. Database is not configured");
            }
            // The approval itself and the resulting deployment info come from the base controller.
            return base.ApproveDeploymentRequest(deploymentRequestId);
        }

        [HttpPost]
        [ActionName("DenyDeploymentRequest")]
        public void DenyDeploymentRequest([FromBody]long deploymentRequestId)
        {
            if (!RepositoryFactory.ValidateDbSetting()) return;
            using (var context = GetDataContext())
            {
                var deploymentRequest =
                    context.DeploymentRequests
                        .SingleOrDefault(d => d.Id == deploymentRequestId);
                // An unknown id raises an ApplicationException instead of returning silently.
                if (deploymentRequest == null)
                {
                    throw new ApplicationException(string.Format("Failed to Deny Deployment Request. Deployment Request Id:{0} is not found", deploymentRequestId));
                }
                // Only the status changes; the message and other fields are left as they are.
                deploymentRequest.Status = DeploymentRequestStatus.Denied;
                context.SaveChanges();
            }
        }

        [HttpPost]
        [ActionName("UpdateDeploymentRequest")]
        public void UpdateDeploymentRequest(UpdateDeploymentRequestInput input)
        {
            if (!RepositoryFactory.ValidateDbSetting()) return;
            using (var context = GetDataContext())
            {
                var deploymentRequest =
                    context.DeploymentRequests
                        .SingleOrDefault(d => d.Id == input.DeploymentRequestId);
                if (deploymentRequest == null)
                {
                    throw new ApplicationException(string.Format("Failed to Deny Deployment Request. Deployment Request Id:{0} is not found", input.DeploymentRequestId));
                }
                // The status is replaced outright with the input value, with no check of the
                // previous status.
                deploymentRequest.Status = input.Status;
                // The new message goes first and the earlier one follows on a new line. For
                // example, an old "Queued" plus input "Failed" gives "Failed", a newline, then
                // "Queued". A null input message makes the result begin with the newline.
                deploymentRequest.Message = input.Message + (string.IsNullOrEmpty(deploymentRequest.Message) ? string.Empty : Environment.NewLine + deploymentRequest.Message);
                context.SaveChanges();
            }
        }

        /// <summary>
        /// A new deployment clears the cached Deployments output here and the tenant controller's
        /// GetDeployments.
        /// </summary>
        [HttpPost]
        [InvalidateCacheOutput("Deployments", typeof(DeploymentsController))]
        [InvalidateCacheOutput("GetDeployments", typeof(TenantController))]
        public DeploymentInfoOut DeployApprovedDeploymentRequest(DeployDeploymentRequestInput input)
        {
            // The general license check runs first, then the request-management feature check,
            // before any user or input handling.
            VConnectLicenseManager.CheckLicenseViolations(null);
            VConnectLicenseManager.CheckFeatureValidity(VConnectConstants.RequestManagementServiceFeature);
            var connectedUserInfo = SelbeLixApi.GetCurrentUserInfo(HttpContext.Current);
            // Template parameter values go through the PowerShell input check before the base
            // controller deploys the request.
            CheckInputParamsForSafePowerShellUse(input.TemplateParamValues);
            // Deploys on behalf of the current user with a null first argument, then maps the
            // resulting deployment through the shared helper.
            return CreateDeploymentInfoOut(base.DeployApprovedDeploymentRequest(null, input, connectedUserInfo.UserId));
        }

        [ActionName("DeleteDeploymentRequest")]
        [HttpPost]
        public void DeleteDeploymentRequest([FromBody]long deploymentRequestId)
        {
            if (!RepositoryFactory.ValidateDbSetting()) return;
            using (var context = GetDataContext())
            {
                var deploymentRequest =
                    context.DeploymentRequests
                        .SingleOrDefault(d => d.Id == deploymentRequestId);
                // A missing request is ignored with no error, unlike deny and update, which throw.
                if (deploymentRequest != null)
                {
                    context.DeploymentRequests.Remove(deploymentRequest);
                    context.SaveChanges();
                }
                
            }
        }

        /// <summary>
        /// Called from RetryDeployment with that call's open context for service-request
        /// deployments.
        /// </summary>
        public void RetryFailedSubDeployment(VConnectDataContext context, long topLevelDeploymentId)
        {
            // Only the first failed operation of the top-level deployment is used; the repository's
            // RetryDeployment has already reset it to Retry. If none exists, operationData is null
            // and the next line throws.
            var operationData = context.Operations.FirstOrDefault(r =>
                r.DeploymentId == topLevelDeploymentId &&
                ((int) r.ExecutionStatus) == ((int) OperationExecutionStatus.Retry));

            // With no async state, nothing more is retried. Otherwise the JSON is read as VM role
            // deployment data, and only the first instance deployment is retried, through a
            // recursive RetryDeployment on its own deployment id.
            if (operationData.AsyncState != null)
            {
                var unSuccessVmRoleInstanceDeploymentInfo =
                    JsonConvert.DeserializeObject<VmRoleDeployOperationBase.VmRoleDeploymentOpAsyncData>(operationData.AsyncState)
                        .RoleVmInstanceDeployments[0];
                RetryDeployment(unSuccessVmRoleInstanceDeploymentInfo.DeploymentId);
            }
        }


        [HttpGet]
        [ActionName("GetServiceRequestParameters")]
        public ServiceRequestTenantParamsOut GetServiceRequestParameters(long serviceRequestId)
        {
            // Delegates to the base helper that gathers a service request's tenant parameters for
            // approval.
            return base.GetServiceRequestParametersForApproval(serviceRequestId);
        }

        [ActionName("ResourceGroupAvailablity")]
        [HttpPost]
        public bool CheckResourceGroupAvailablityForDeployment([FromBody] long deploymentRequestId)
        {
            // Delegates to the base check of whether the request's resource group can take a new
            // deployment.
            return base.CheckResourceGroupAvailablityForDeployment(deploymentRequestId);
        }
        [HttpPost]
        [ActionName("ApproveDeploymentRequest")]
        public int GetResourceGroupActiveDeploymentsCount(long deploymentRequestId)
        {
            // Delegates to the base count of active deployments in the request's resource group.
            return base.GetResourceGroupActiveDeploymentsCount(deploymentRequestId);
        }
    }
}
