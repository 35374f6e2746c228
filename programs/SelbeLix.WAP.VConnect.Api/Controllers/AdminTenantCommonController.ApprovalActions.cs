/*
 * Handles approval prompts and request workflows, linking workflow instances from the request
 * management service to deployment requests in the local data context. Prompt reads, prompt
 * responses, cancellation and form updates go through GetRmsContext. Deployment lookups open a
 * data context per call and dispose it when done. Most entry points first call
 * RepositoryFactory.ValidateDbSetting and return null or nothing when it reports false. Cancelling
 * a workflow and changing a form's state are allowed only for the user recorded as the form's
 * submitter. Resource-group availability is decided by counting active deployments, unless
 * parallel deployment is enabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using SelbeLix.Api;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.Deployments;
using SelbeLix.WAP.VConnect.DataContracts.RequestManagement;
using SelbeLix.WAP.Common;
using SelbeLix.Operations.Common;
using SelbeLix.Operations.Persistence.Sql;
using SelbeLix.Operations.Persistence.Sql.DataModel;
using Trisul.Workflows.RequestManagement;
using Trisul.Workflows.RequestManagementService;
using Trisul.Workflows.Contracts;
using Trisul.Workflows.Contracts.Models.RequestManagement;
using SelbeLix.WAP.VConnect.Persistence.Sql.Data.ResourceGroups;

namespace SelbeLix.WAP.VConnect.Api.Controllers
{
    public abstract partial class AdminTenantCommonController : VConnectCommonController
    {
        /// <summary>
        /// Returns only the prompts that can be tied to a deployment request, filling in
        /// subscription, deployment request id and request type on the same objects it adds.
        /// Prompts with no link are left out of the result.
        /// </summary>
        private List<PromptInfoOut> AttachDeploymentRequestIds(List<PromptInfoOut> promptDetails)
        {
            var list = new List<PromptInfoOut>();

            // One context serves every prompt in the loop and is disposed in the finally block,
            // even if the loop exits early.
            var context = GetDataContext();
  
            try
            {
                foreach (var promptDetail in promptDetails)
                {
                    
                    // The per-prompt try lets one failing lookup skip that prompt while the rest
                    // are still processed.
                    try
                    {


                        // If several workflow rows share this instance id, the first match is used
                        // here, while GetPromptDetails takes the last.
                        var instanceId = context.DeploymentRequestWorkflows.FirstOrDefault(x => x.RequestWorkflowInstanceId == promptDetail.InstanceId)?.DeploymentRequestId;

                        // A missing workflow row gives null, and an id of 0 is treated the same
                        // way, so either case skips the prompt.
                        if(instanceId == 0 || instanceId == null)
                            continue;
                        var data = context.DeploymentRequests.FirstOrDefault(x => x.Id == instanceId);
                        promptDetail.Subscription_Id = data.SubscriptionId;
                        promptDetail.DeploymentRequestId = instanceId.Value;
                        promptDetail.RequestType = data.Type;
                        list.Add(promptDetail);
                    }
                    catch (Exception e)
                    {
                        new SelbeLixOpError(e.Message);
                    }
                }
            }
            finally
            {
                context?.Dispose();
            }
            
            return list;
        }

        /// <summary>
        /// Builds the prompt's output from the request management service, then adds the deployment
        /// request id from the local workflow table, or 0 when there is no link.
        /// </summary>
        public PromptInfoOut GetPromptDetails(Guid promptId)
        {
            if (!RepositoryFactory.ValidateDbSetting())
            {
                return null;
            }

            var prompt = GetRmsContext().ManagementDataService.GetPromptRequest(promptId);
            var output = GetPromptInfoOut(prompt);
            
            var context = GetDataContext();
            try
            {

                // AsEnumerable moves LastOrDefault into memory over all matching rows, so the last
                // row in the returned order wins.
                var requestId = context.DeploymentRequestWorkflows.Where(x => x.RequestWorkflowInstanceId == output.InstanceId).AsEnumerable().LastOrDefault()?.DeploymentRequestId;
                output.DeploymentRequestId = requestId ?? 0;
            }
            finally
            {
                context?.Dispose();
            }
            return output;
        }

        public void CancelWorkflow(long requestFormId, string userId)
        {

            // When the database setting does not validate, the method returns without cancelling
            // anything.
            if (!RepositoryFactory.ValidateDbSetting())
            {
                return;
            }

            var rmsContext = GetRmsContext();
            try
            {
                var workflowInstance = rmsContext.ManagementDataService.GetRequestWorkflowInstance(requestFormId);
                // A missing instance or form leaves this null, which the check below treats as a
                // refusal.
                var submittedUserId = workflowInstance?.RequestForm?.SubmittedByUserId;

                // Only the submitter may cancel, compared without regard to case, so "Alice"
                // matches "alice".
                if (string.IsNullOrEmpty(submittedUserId) || !submittedUserId.Equals(userId, StringComparison.OrdinalIgnoreCase))
                {
                    throw new SelbeLixOpError(Resources.AuthCancelWorkflowErr);
                }

                rmsContext.ManagementService.CancelRequestWorkflow(requestFormId);
            }
            catch (Exception ex)
            {
                // Every failure, including the authorization refusal, is logged with its stack
                // trace and rethrown as SelbeLixOpError.
                EventLogLogger.LogError(string.Format(Resources.CancelWorkflowErr, ex.Message, ex.StackTrace));
                throw new SelbeLixOpError(ex.Message);
            }            
        }


        /// <summary>
        /// Sends the user's response to the prompt service and turns any failure into
        /// SelbeLixOpError, so callers see a single exception type.
        /// </summary>
        protected PromptInfoOut UpdatePrompt(PromptResponseInput input,string userId)
        {
            if (!RepositoryFactory.ValidateDbSetting())
            {
                return null;
            }

            var rmsContext = GetRmsContext();
            try
            {
                var result = rmsContext.ManagementService.UpdatePromptResponse(new Trisul.Workflows.Contracts.Models.RequestManagement.PromptResponse
                {
                    PromptRequestId = input.PromptId,
                    ResponseJson = input.Response,
                    ResponseReason = input.ResponseReason,
                    RespondedUserId = userId
                });

                if (!result.IsSuccess)
                {
                    throw new SelbeLixOpError(result.Message);
                }

                // Even a successful update is refused unless the prompt's StateReason is exactly
                // "OK", and the reason is put into the error message.
                if (result.PromptRequest.StateReason != "OK")
                {
                    throw new SelbeLixOpError(string.Format(Resources.IncorrectSelectionErr, result.PromptRequest.StateReason));
                }


                var obj = GetPromptInfoOut(result.PromptRequest);
                obj.Title = input.Title;
                // This is an exact, case-sensitive match, so any Response other than "ok" is
                // logged as a rejection.
                var responseString = obj.Response.Equals("ok")
                    ? Resources.CallLogMessageAccept
                    : Resources.CallLogMessageReject;

                UpdateCallLog(obj.Title, string.Format(Resources.CallLogMessage, responseString));
                    
                return obj;
            }
            catch (SelbeLixOpError)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new SelbeLixOpError(e.Message);
            }
        }

        [CallLog]
        protected RequestFormOut UpdateRequestFormStatus(UpdateRequestFormStatusInput input)
        {
            if (!RepositoryFactory.ValidateDbSetting())
            {
                return null;
            }

            try
            {
                var requestManagementContext = GetRmsContext();
                // The form is loaded and saved through this one DbContext, so the state change
                // below is written by SaveChanges on the same instance.
                using (var rmc = requestManagementContext.DbContextFactory.Create())
                {
                    // The owner is matched by lowering both ids. SingleOrDefault throws if more
                    // than one form matches.
                    var requestForm = rmc.RequestForms.SingleOrDefault(x => x.Id == input.RequestFormId && x.SubmittedByUserId.ToLower() == input.UserId.ToLower());
                    if (requestForm == null)
                    {
                        throw new Exception(string.Format(Resources.requestFormNotFound, input.RequestFormId));
                    }

                    // A form that is already Submitted cannot have its state changed here.
                    if (requestForm.FormState == RequestFormState.Submitted)
                    {
                        throw new Exception(string.Format(Resources.updateWipError, input.RequestFormId));
                    }

                    // Enum.Parse throws for a name that does not match a RequestFormState member,
                    // and that error is caught below.
                    requestForm.FormState = (RequestFormState)Enum.Parse(typeof(RequestFormState), input.StatusString);

                    // The in-progress status is written before SaveChanges and the success status
                    // only after it, so a save failure never records success.
                    UpdateCallLogMessageStatus(Resources.UpdateRequestFormInProgress);

                    rmc.SaveChanges();

                    UpdateCallLogMessageStatus(Resources.UpdateWipRequestFormSuccess);

                    return GetRequestFormOut(requestForm);
                }

            }
            catch(Exception ex)
            {
                // Every failure, including a missing form or a bad status string, is written to
                // the call log and the method returns null instead of throwing.
                UpdateCallLogMessageStatus(Resources.updateWipFormError + ex);
            }

            return null;
        }

        /// <summary>
        /// Goes from deployment request to its resource group, then counts that group's deployments
        /// in the listed statuses. It throws when either record is missing.
        /// </summary>
        public int GetResourceGroupActiveDeploymentsCount(long deploymentRequestId)
        {

            using (var vContext = this.GetDataContext())
            {
                var deploymentRequest = vContext.DeploymentRequests.FirstOrDefault(x => x.Id == deploymentRequestId);
                if (deploymentRequest == null)
                {
                    throw new ApplicationException(string.Format(Resources.DeploymentRequestNotFound, deploymentRequestId));
                }
                var resourceGroup = vContext.ResourceGroups.FirstOrDefault(x => x.Id == deploymentRequest.ResourceGroupId);
                if (resourceGroup == null)
                {
                    throw new InvalidOperationException(string.Format(Resources.ResourceGroupNotFound, deploymentRequest.ResourceGroupId));

                }

                // This list is what counts as active here, and it includes finished states such as
                // Succeeded and Failed.
                var deploymentStatuses = new List<DeploymentStatus>()
                {
                    DeploymentStatus.Queued,
                    DeploymentStatus.Error,
                    DeploymentStatus.Running,
                    DeploymentStatus.Succeeded,
                    DeploymentStatus.Failed
                };

                // Counts resource-group deployments with the same group name in the group's
                // subscription whose status is in the list above. A count of 2 means two such
                // deployments exist.
                return vContext.Deployments.Count(
                 x =>
                   (x.ResourceType == DeploymentInfo.ResourceType_ResourceGroup
                     && x.ResourceName == resourceGroup.Name
                     && x.OwnerId == resourceGroup.SubscriptionId)
                      && deploymentStatuses.Contains((DeploymentStatus)x.Status)
                 );


            }


        }

        /// <summary>
        /// Reports whether a new deployment may target the request's resource group.
        /// </summary>
        public bool CheckResourceGroupAvailablityForDeployment(long deploymentRequestId)
        {
            using (var vContext = this.GetDataContext())
            {

                // With parallel deployment allowed, the method returns true without counting
                // anything.
                var isParallelDeploymentSettingEnabled = vContext.IsAllowParallelDeploymentForDeploymentRequest();
                if (isParallelDeploymentSettingEnabled)
                {
                    return true;
                }
                else 
                { 
                    // This opens a second data context while the outer one is still open.
                    var resourceGroupActiveDeploymentsCounterpart =GetResourceGroupActiveDeploymentsCount(deploymentRequestId);
                    // The group is free only when the count is 0. For example, one Queued
                    // deployment makes the count 1, so the result is false.
                    return resourceGroupActiveDeploymentsCounterpart==0;
                }
            }                        
        }
    }

}
