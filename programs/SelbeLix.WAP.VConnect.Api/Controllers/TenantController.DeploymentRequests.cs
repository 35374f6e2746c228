/*
 * Serves the tenant endpoints for deployment requests. They list and filter requests, read their
 * parameters, forms and prompts, create requests, estimate cost, deploy approved requests and
 * delete them. Each call resolves the current user from HttpContext.Current and opens its own data
 * context. GetDeploymentRequests builds every row through BuildDeploymentRequestInfo, then keeps
 * it only for subscription admins, resource-group contributors or the request's creator.
 * GetDeploymentRequestData reaches that same list through the controller's TenantApiClient and
 * narrows it by names stored in the database. Create and delete clear cached output of the listing
 * actions; deploy clears the deployment listings.
 */
namespace SelbeLix.WAP.VConnect.Api.Controllers
{
    using SelbeLix.Api;
    using SelbeLix.Api.Controllers;
    using SelbeLix.Operations.Common;
    using SelbeLix.Operations.Persistence.Sql;
    using SelbeLix.WAP.Common;
    using SelbeLix.WAP.VConnect.Api.Data;
    using SelbeLix.WAP.VConnect.Api.DataContext;
    using SelbeLix.WAP.VConnect.Api.License;
    using SelbeLix.WAP.VConnect.Api.Service;
    using SelbeLix.WAP.VConnect.Common.Permissions;
    using SelbeLix.WAP.VConnect.Common.Service;
    using SelbeLix.WAP.VConnect.DataContracts;
    using SelbeLix.WAP.VConnect.DataContracts.Deployments;
    using SelbeLix.WAP.VConnect.DataContracts.Roles;
    using SelbeLix.WAP.VConnect.Persistence.Sql.Data.ResourceGroups;
    using CompatCheckAndMigrate;
    using System;
    using System.Collections.Generic;
    using System.Data.Entity;
    using System.Linq;
    using System.Net.Http;
    using System.Threading.Tasks;
    using System.Web;
    using System.Web.Http;
    using Trisul.Workflows.Contracts.CallContext;
    using Trisul.Workflows.Contracts.Models.RequestForm;
    using Trisul.Workflows.WorkflowClient;
    using WebAPI.OutputCache;
    using ParamVal = SelbeLix.WAP.Common.ParamVal;

    /// <summary>
    ///     Provisioning API controller
    /// </summary>
    public sealed partial class TenantController : AdminTenantCommonController
    {
        /// <summary>
        /// Finds the deployment's resource group from its ResourceType. A resource-group id comes
        /// straight from ResourceId, and a VM id is looked up in VMConfigDatas to get its
        /// ResourceGroupId. Subscription- and tenant-scoped deployments pass at once, and every
        /// other type is refused. A group-based deployment passes only for a subscription admin or
        /// a user with read access to that group.
        /// </summary>
        private bool CanUserReadDeployment(string subscriptionId, long deploymentId, ConnectedUserInfo connectedUserInfo)
        {
            using (VConnectDataContext dataContext = this.GetDataContext())
                {
                    // Single throws when no deployment has this id, so an unknown id ends in an
                    // exception rather than in false.
                    DeploymentData deploymentData = dataContext.Deployments.Single(row => row.DeploymentId == deploymentId);

                    long? resourceGroupId = null;
                    if (deploymentData.ResourceType == ProvisioningResourceRepository.ResourceTypeResourceGroup)
                    {
                    resourceGroupId = long.Parse(deploymentData.ResourceId);
                }
                    else if (deploymentData.ResourceType == ProvisioningResourceRepository.ResourceTypeVirtualMachine)
                    {
                        // VM rows are keyed by int here: a ResourceId of "42" reads VMConfigDatas
                        // row 42 and takes its ResourceGroupId.
                        var id = int.Parse(deploymentData.ResourceId);
                        resourceGroupId = dataContext.VMConfigDatas.Single(row => row.Id == id).ResourceGroupId;
                    }
                    else if (deploymentData.ResourceType == Api.DataContext.ProvisioningResourceRepository.ResourceTypeScopeSubscription ||
                            deploymentData.ResourceType == Api.DataContext.ProvisioningResourceRepository.ResourceTypeScopeTenant)
                    {
                    // for now do not check if the user has access to the subscription/tenant
                    // other permissions such as VM Read are checked outside
                    return true;
                }
                    else
                    {
                        // A resource type outside the four handled ones is always denied.
                        return false;
                }

                // Admin status is checked first, so the permitted-entities set is only built for
                // users who are not subscription admins.
                if (!PermissionManager.IsSubscriptionAdmin(dataContext, subscriptionId, connectedUserInfo.UserId) &&
                        !PermissionManager.GetPermittedEntities(dataContext, connectedUserInfo).HasResourceGroupReadAccess(resourceGroupId))
                    {
                        return false;
                    }
                }

            return true;
        }

        /// <summary>
        ///     Retrieves the deployment parameters.
        /// </summary>
        /// <param name="subscriptionId">The subscription id passed in from the url, though we do not use it.</param>
        /// <param name="vmConfigId">The VMConfigId.</param>
        /// <returns></returns>
        [ActionName("GetTenantDeploymentParams")]
        [HttpGet]
        public ParamDef GetTenantDeploymentParams(string subscriptionId, int vmConfigId)
        {
            // The subscription id is dropped; the overload that takes only the VM config id does
            // the lookup.
            return this.GetTenantDeploymentParams(vmConfigId);
        }

        /// <summary>
        ///     Retrieves the tenant request parameters.
        /// </summary>
        /// <param name="subscriptionId">The subscription id passed in from the url, though we do not use it.</param>
        /// <param name="deploymentRequestId">The deployment request id.</param>
        /// <returns></returns>
        [HttpGet]
        [ActionName("GetTenantDeploymentRequestParams")]
        public DeploymentRequestParamsOut GetTenantDeploymentRequestParams(string subscriptionId, int deploymentRequestId)
        {
            // As above, only the request id reaches the overload that does the work.
            return this.GetTenantDeploymentRequestParams(deploymentRequestId);
        }

        /// <summary>
        /// Retrieves the list of deployment requests for given subscription
        /// </summary>
        /// <param name="subscriptionId"></param>
        /// <param name="userId"></param>
        /// <returns></returns>
        [ActionName("GetDeploymentRequests")]
        [HttpGet]
        [CallLog]
        public List<DeploymentRequestInfoOut> GetDeploymentRequests(string subscriptionId, string userId)
        {
            // The call log is tagged before anything can fail, so an error recorded in the catch
            // block is tied to this subscription and method.
            UpdateCallLogSubscriptionAndMethodProperties(subscriptionId, "GetDeploymentRequests");
            try
            {
                // The licence flag does not block the call. It is passed to
                // BuildDeploymentRequestInfo as readPrompts and decides whether prompts and custom
                // parameters are filled.
                var isReRunNeeded = VConnectLicenseManager.IsFeatureEnabled(VConnectConstants.RequestManagementServiceFeature);
                // An invalid database setting gives an empty list, which the caller cannot tell
                // apart from a subscription with no requests.
                if (!RepositoryFactory.ValidateDbSetting())
                {
                    return new List<DeploymentRequestInfoOut>();
                }

                var connectedUserInfo = SelbeLixApi.GetCurrentUserInfo(HttpContext.Current);
                var deploymentRequestResults = new List<DeploymentRequestInfoOut>();
                using (var dataContext = this.GetDataContext())
                    {
                        // Requests already in DeployedSuccessfully status are left out. The filter
                        // and the newest-Id-first ordering run in the database.
                        var deploymentRequestsData = dataContext.DeploymentRequests.Where(row => row.SubscriptionId == subscriptionId
                                                                                            && row.Status != DeploymentRequestStatus.DeployedSuccessfully)
                                                                                   .OrderByDescending(row => row.Id)
                                                                                   .ToList();
                        // Admin status and the default custom parameters are read once per call
                        // and shared by every row.
                        var isSubscriptionAdmin = PermissionManager.IsSubscriptionAdmin(dataContext, subscriptionId, connectedUserInfo.UserId);
                        var customParameters = CommonVirtualMachineService.GetDeploymentRequestDefaultCustomParameters(context: dataContext);
                        foreach (var deploymentRequestData in deploymentRequestsData)
                        {
                            // Each row is fully built, including its contributor check, before the
                            // visibility rule decides whether to keep it.
                            var requestResult = this.BuildDeploymentRequestInfo(dataContext, deploymentRequestData, connectedUserInfo, customParameters, isReRunNeeded);
                            // A row is kept for a subscription admin, for a contributor on the
                            // request's resource group, or for the request's creator; any other
                            // row is dropped without error.
                            if (isSubscriptionAdmin || requestResult.UserHasContributorAccess)
                            {
                            deploymentRequestResults.Add(requestResult);
                        }
                            else if (deploymentRequestData.CreatedBy == connectedUserInfo.UserId)
                            {
                                deploymentRequestResults.Add(requestResult);
                    }
                        }
                    }

                // DeploymentRequestId is filled from the row Id, so this sort keeps the
                // newest-first order of the query.
                return deploymentRequestResults.OrderByDescending(x => x.DeploymentRequestId).ToList();
                }
            catch (Exception exception)
            {
                // Any failure is written to the call log and swallowed, and the caller gets the
                // empty list below.
                this.UpdateCallLogMessageStatus($"GetDeploymentRequests Error : {exception.Message}");
        }

            // Reached only after an exception.
            return new List<DeploymentRequestInfoOut>();
    }

        /// <summary>
        /// Gets the list of deployment requests for the subscription based on  the input received
        /// </summary>
        /// <param name="subscriptionId"></param>
        /// <param name="input"></param>
        /// <returns></returns>
        [HttpPost]
        [CallLog]
        public async Task<List<DeploymentRequestInfoOut>> GetDeploymentRequestData(string subscriptionId, GetDeploymentInput input)
        {
            // "deployment" in any letter case selects matching against stored deployment requests;
            // any other value, such as "deployments", matches against deployments. A null
            // OperationType throws here before either branch runs.
            if (input.OperationType.ToLower().Equals("deployment"))
            {
                return await GetMatchingDeploymentRequests(subscriptionId, input.DeploymentStatus);
            }
            else
            {
                return await GetMatchingDeployments(subscriptionId, input.DeploymentStatus);
            }
            // Keeps the listed requests whose DeploymentName equals, ignoring case, the name of a
            // stored deployment. That deployment must be owned by the subscription, be in the
            // asked status and use a template of the user's template group. For example, with a
            // null status and a Succeeded deployment "Web01", a listed request whose
            // DeploymentName is "web01" is kept.
            async Task<List<DeploymentRequestInfoOut>> GetMatchingDeployments(string requestSubscriptionId, string deploymentStatus)
            {
                int templateGroupId;
                IQueryable<DeploymentData> deploymentsQuery;
                List<DeploymentData> deployments;
                // GetUserTemplateGroupsId returns 0, so only templates in group 0 match.
                templateGroupId = this.GetUserTemplateGroupsId();
                using (VConnectDataContext dataContext = this.GetDataContext())
                {
                    // ToList loads every Deployments row before the Where, so the filter runs in
                    // memory. There Status.ToString gives the enum member name compared with the
                    // text, defaulting to Succeeded when no status is given.
                    deploymentsQuery = dataContext.Deployments.ToList().AsQueryable().Where(row => row.OwnerId.Equals(requestSubscriptionId) && row.Status.ToString().Equals(deploymentStatus ?? nameof(DeploymentStatus.Succeeded), StringComparison.OrdinalIgnoreCase) && row.DeploymentTemplate.TemplateGroupId == templateGroupId);
                    deployments = deploymentsQuery.OrderByDescending(row => row.CreatedOn).ToList();
                    // The listed requests come from GetDeploymentRequests, so they are already
                    // limited to what the current user may see. Stored deployments with a null
                    // name and listed requests with an empty DeploymentName never match.
                    return (await this.GetApiClient().DeploymentRequests.GetDeploymentRequests(requestSubscriptionId, templateGroupId)).FindAll(row => deployments.Any(deploymentData => deploymentData.DeploymentName != null && !string.IsNullOrEmpty(row.DeploymentName) && deploymentData.DeploymentName.ToLower().Equals(row.DeploymentName.ToLower())));
                }
            }
            // Same pattern over stored deployment requests. The status defaults to
            // DeployedSuccessfully, and a listed request is kept when its Name, or its
            // DeploymentName, equals a stored request's Name ignoring case.
            async Task<List<DeploymentRequestInfoOut>> GetMatchingDeploymentRequests(string requestSubscriptionId, string deploymentStatus)
            {
                int templateGroupId;
                IQueryable<DeploymentRequestData> deploymentRequestsQuery;
                List<DeploymentRequestData> deploymentRequests;
                templateGroupId = this.GetUserTemplateGroupsId();
                using (VConnectDataContext dataContext = this.GetDataContext())
                {
                    // As with deployments, the whole table is read first, and the status and
                    // template-group filter then runs in memory on the enum member name.
                    deploymentRequestsQuery = dataContext.DeploymentRequests.ToList().AsQueryable().Where(row => row.SubscriptionId.Equals(requestSubscriptionId) && row.Status.ToString().Equals(deploymentStatus ?? nameof(DeploymentRequestStatus.DeployedSuccessfully), StringComparison.OrdinalIgnoreCase) && row.DeploymentTemplate.TemplateGroupId == templateGroupId);
                    deploymentRequests = deploymentRequestsQuery.OrderByDescending(row => row.CreatedDateTime).ToList();
                    return (await this.GetApiClient().DeploymentRequests.GetDeploymentRequests(requestSubscriptionId, templateGroupId)).FindAll(row => deploymentRequests.Any(deploymentRequestData => deploymentRequestData.Name != null && deploymentRequestData.Name.ToLower().Equals(row.Name.ToLower()) ||
                                                                                                                        (!string.IsNullOrEmpty(row.DeploymentName) && row.DeploymentName.ToLower().Equals(deploymentRequestData.Name.ToLower()))));
                }
            }
        }

        /// <summary>
        ///     Gets deployment request form for the provided deployment request identifier.
        /// </summary>
        /// <param name="subscriptionId">The subscription identifier.</param>
        /// <param name="deploymentRequestId">The deployment request identifier.</param>
        /// <returns></returns>
        [ActionName("GetRequestFormForDeploymentRequestId")]
        [HttpGet]
        public SubmittedRequestFormDetails GetRequestFormForDeploymentRequestId(string subscriptionId, long deploymentRequestId)
        {
            // The feature check runs before the user lookup and before any data access.
            VConnectLicenseManager.CheckFeatureValidity(VConnectConstants.RequestManagementServiceFeature);
            var connectedUserInfo = SelbeLixApi.GetCurrentUserInfo(HttpContext.Current);
            using (VConnectDataContext dataContext = this.GetDataContext())
                {
                    // The overload gets the caller's user id here, whereas
                    // BuildDeploymentRequestInfo passes the request's creator.
                    return this.GetRequestFormForDeploymentRequestId(dataContext, deploymentRequestId, subscriptionId, connectedUserInfo.UserId);
                }
        }

        /// <summary>
        ///     Gets the approval prompt data for a data request identifier.
        /// </summary>
        /// <param name="deploymentRequestId">The deployment request identifier.</param>
        /// <returns></returns>
        [HttpGet]
        [ActionName("GetDeploymentRequestApprovalData")]
        public List<PromptInfoOut> GetDeploymentRequestApprovalData(long deploymentRequestId)
        {
            // No subscription id is taken; approval data is found by request id and the caller's
            // user id.
            VConnectLicenseManager.CheckFeatureValidity(VConnectConstants.RequestManagementServiceFeature);
            var connectedUserInfo = SelbeLixApi.GetCurrentUserInfo(HttpContext.Current);
            return GetDeploymentRequestApprovalData(deploymentRequestId, connectedUserInfo.UserId);
        }

        /// <summary>
        /// Joins the request row, its resource group with that group's subscription, and its
        /// submitted form into one output row. Custom parameters are copied only when defaults
        /// exist, readPrompts is true, workflows are enabled and a form was found. Each default
        /// whose name equals a form field name (case-sensitive) gives a value of the field's Data
        /// and the default's Type. For example, a default "CostCenter" of type string and a form
        /// field CostCenter with "A12" give CostCenter = "A12"; form fields with no default are
        /// skipped.
        /// </summary>
        private DeploymentRequestInfoOut BuildDeploymentRequestInfo(VConnectDataContext dataContext, DeploymentRequestData deploymentRequestRowData, ConnectedUserInfo connectedUserInfo, List<ParamVal> customParameters, bool readPrompts)
        {
            // Include loads the subscription in the same query so SubscriptionName can be read
            // afterwards. A missing group leaves both names null through the null-conditional
            // reads below.
            var resourceGroupData = dataContext.ResourceGroups.Include(x => x.Subscription)
                                                            .FirstOrDefault(x => x.Id == deploymentRequestRowData.ResourceGroupId);
            var requestCustomParameters = new List<ParamVal>();
            // The form is fetched as the request's creator, not as the user viewing the list.
            var submittedRequestFormDetails = this.GetRequestFormForDeploymentRequestId(dataContext, deploymentRequestRowData.Id, deploymentRequestRowData.SubscriptionId, deploymentRequestRowData.CreatedBy);
            if (customParameters != null && readPrompts && dataContext.IsRequestManagementWorkflowsEnabled() && submittedRequestFormDetails != null)
            {
                List<RequestFormFieldData> customFields = submittedRequestFormDetails.Fields;
                foreach (var param in customParameters)
                {
                    var field = customFields.FirstOrDefault(f => f.Name.Equals(param.Name));
                    if (field != null)
                    {
                        requestCustomParameters.Add(new ParamVal
                        {
                            Name = param.Name,
                            Value = field.Data,
                            Type = param.Type
                        });
                    }
                }
            }

            var deploymentRequestTemplate = this.GetDeploymentRequestTemplate(deploymentRequestRowData.DeploymentTemplateJson);

            // SpecifyKind marks the stored time as UTC without shifting it. Prompts go through the
            // public GetDeploymentRequestPrompts, which checks the licence feature and database
            // setting again and uses the current HTTP user.
            var result = new DeploymentRequestInfoOut
            {
                Name = deploymentRequestRowData.Name,
                DeploymentRequestId = deploymentRequestRowData.Id,
                Subscription_Id = deploymentRequestRowData.SubscriptionId,
                SubscriptionName = resourceGroupData?.Subscription.SubscriptionName,
                Status = deploymentRequestRowData.Status.ToString(),
                RequestFormId = submittedRequestFormDetails?.Id,
                RequestType = deploymentRequestRowData.Type,
                CreatedDateTime = DateTime.SpecifyKind(deploymentRequestRowData.CreatedDateTime, DateTimeKind.Utc),
                ResourceGroupId = deploymentRequestRowData.ResourceGroupId,
                ResourceGroupName = resourceGroupData?.Name,
                Message = deploymentRequestRowData.Message,
                CustomParameters = requestCustomParameters,
                DeploymentTemplate = deploymentRequestTemplate,
                Prompts = readPrompts ? this.GetDeploymentRequestPrompts(deploymentRequestRowData.SubscriptionId, deploymentRequestRowData.Id) : null
            };

            // With no signed-in user id, UserHasContributorAccess is left unset, so only the admin
            // or creator rule can keep the row in GetDeploymentRequests.
            if (connectedUserInfo != null && !string.IsNullOrEmpty(connectedUserInfo.UserId))
            {
                // A null permitted-entities set counts as no contributor access.
                result.UserHasContributorAccess = PermissionManager.GetPermittedEntities(dataContext, connectedUserInfo)?.HasResourceGroupContributorAccess(deploymentRequestRowData.ResourceGroupId) ?? false;
            }

            return result;
        }

        /// <summary>
        ///     Gets the deployment request create options.
        /// </summary>
        /// <param name="subscriptionId">The subscription id.</param>
        /// <returns></returns>
        [HttpGet]
        public DeploymentRequestCreateOptions GetDeploymentRequestCreateOptions(string subscriptionId)
        {
            // The general licence check runs before the feature check, and both run before the VM
            // service is asked for options.
            VConnectLicenseManager.CheckLicenseViolations(null);
            VConnectLicenseManager.CheckFeatureValidity(VConnectConstants.RequestManagementServiceFeature);
            return this.VMService.GetDeploymentRequestCreateOptions(subscriptionId);
        }

        /// <summary>
        ///     Creates the deployment request.
        /// </summary>
        /// <param name="subscriptionId">The subscription id.</param>
        /// <param name="input">The input.</param>
        /// <returns></returns>
        [HttpPost]
        [CallLog]
        [InvalidateCacheOutput(nameof(GetDeploymentRequests))]
        [InvalidateCacheOutput("DeploymentRequests", typeof(DeploymentsController))]
        public CreateDeploymentRequestResult CreateDeploymentRequest(string subscriptionId, CreateDeploymentRequestInput input)
        {
            this.UpdateCallLogSubscriptionAndMethodProperties(subscriptionId, "CreateDeploymentRequest");
            // Creation is delegated with the full input. The attributes above clear cached output
            // of GetDeploymentRequests and of the DeploymentsController DeploymentRequests action
            // once this call runs.
            return this.CreateVmDeploymentRequest(subscriptionId, input);
        }

        /// <summary>
        ///     Gets the deployment request cost estimate.
        /// </summary>
        /// <param name="subscriptionId">The subscription identifier.</param>
        /// <param name="input">The input.</param>
        /// <returns></returns>
        [HttpPost]
        public async Task<DeploymentRequestCostEstimateOut> GetDeploymentRequestCostEstimate(string subscriptionId, CreateDeploymentRequestInput input)
        {
            // Takes the same input type as CreateDeploymentRequest, so a cost can be estimated
            // from the values that would create the request.
            return await this.GetDeploymentRequestCostEstimateInternalAsync(subscriptionId, input);
        }

        /// <summary>
        ///     Gets deployment request prompts.
        /// </summary>
        /// <param name="subscriptionId">The subscription identifier.</param>
        /// <param name="id">The deployment request identifier.</param>
        /// <returns></returns>
        [HttpGet]
        [ActionName("DeploymentRequestPrompts")]
        public List<PromptInfoOut> GetDeploymentRequestPrompts(string subscriptionId, long id)
        {
            VConnectLicenseManager.CheckFeatureValidity(VConnectConstants.RequestManagementServiceFeature);
            // An invalid database setting returns null here rather than an empty list.
            if (!RepositoryFactory.ValidateDbSetting())
            {
                return null;
            }

            var connectedUserInfo = SelbeLixApi.GetCurrentUserInfo(HttpContext.Current);
            // Prompts are looked up by request id and subscription for the caller's user id.
            return this.GetDeploymentRequestPromptInfos(id, subscriptionId, connectedUserInfo.UserId);
        }

        /// <summary>
        ///     Deploys the approved deployment request.
        /// </summary>
        /// <param name="subscriptionId">The subscription id.</param>
        /// <param name="input">The input.</param>
        /// <returns>
        ///     A <see cref="DeploymentRequestInfoOut" /> instance that identifies the deployment.
        /// </returns>
        [HttpPost]
        [CallLog]
        [InvalidateCacheOutput("Deployments", typeof(DeploymentsController))]
        [InvalidateCacheOutput("GetDeployments", typeof(TenantController))]
        public DeploymentRequestInfoOut DeployApprovedDeploymentRequest(string subscriptionId, DeployDeploymentRequestInput input)
        {
            this.UpdateCallLogSubscriptionAndMethodProperties(subscriptionId, "DeployApprovedDeploymentRequest");

            // Both licence checks sit outside the try block, so a licence failure is not written
            // to the call log message.
            VConnectLicenseManager.CheckLicenseViolations(null);
            VConnectLicenseManager.CheckFeatureValidity(VConnectConstants.RequestManagementServiceFeature);

            try
            {
                var connectedUserInfo = SelbeLixApi.GetCurrentUserInfo(HttpContext.Current);

                // The template parameter values are checked before the deployment is started.
                CheckInputParamsForSafePowerShellUse(input.TemplateParamValues);

                // The overload does the deployment. Its DeploymentId is reported back as
                // DeploymentRequestId, and its status is reported as both enum name and
                // StatusString.
                var deployDeployment = this.DeployApprovedDeploymentRequest(subscriptionId, input, connectedUserInfo.UserId);
                this.UpdateCallLog(deployDeployment.DeploymentName, "Success");
                return new DeploymentRequestInfoOut
                {
                    Name = deployDeployment.DeploymentName,
                    Message = "Triggered deployment process.",
                    DeploymentRequestId = deployDeployment.DeploymentId,
                    Status = deployDeployment.Status.ToString(),
                    StatusString = deployDeployment.StatusString
                };
            }
            catch (Exception ex)
            {
                this.UpdateCallLogMessageStatus($"DeployApprovedDeploymentRequest Error : {ex.Message}");
                // The caller receives a plain Exception that carries only the message; the
                // original exception type and its inner exception are not kept.
                throw new Exception(ex.Message);
            }
        }


        /// <summary>
        ///     Deletes the deployment request
        /// </summary>
        /// <param name="subscriptionId">The subscription id.</param>
        /// <param name="deploymentRequestId">The deployment request identifier.</param>
        [HttpPost]
        [CallLog]
        [InvalidateCacheOutput(nameof(GetDeploymentRequests))]
        public void DeleteDeploymentRequest(string subscriptionId, [FromBody] long deploymentRequestId)
        {
            // Tags the call log before the try block, so errors recorded below are attributed to
            // this subscription.
            this.UpdateCallLogSubscriptionAndMethodProperties(subscriptionId, "DeleteDeploymentRequest");

            try
            {
                using (VConnectDataContext dataContext = this.GetDataContext())
                    {
                        // The request must match both id and subscription, so an id from another
                        // subscription is treated as not found.
                        DeploymentRequestData existingDeploymentRequest = dataContext.DeploymentRequests.FirstOrDefault(row => row.Id == deploymentRequestId
                                                                                                                            && row.SubscriptionId == subscriptionId);
                        var connectedUserInfo = SelbeLixApi.GetCurrentUserInfo(HttpContext.Current);
                        // Deletion is allowed for a subscription admin, the request's creator or a
                        // contributor on its resource group; otherwise nothing happens and no
                        // error is raised.
                        if (existingDeploymentRequest != null
                            && (PermissionManager.IsSubscriptionAdmin(dataContext, subscriptionId, connectedUserInfo.UserId)
                                || existingDeploymentRequest.CreatedBy == connectedUserInfo.UserId
                                || (PermissionManager.GetPermittedEntities(dataContext, connectedUserInfo)?.HasResourceGroupContributorAccess(existingDeploymentRequest.ResourceGroupId) ?? false)))
                        {
                            dataContext.DeploymentRequests.Remove(existingDeploymentRequest);
                            // SaveChanges commits the removal; the entity object is still readable
                            // afterwards, which is where the logged name comes from.
                            dataContext.SaveChanges();
                            this.UpdateCallLog(existingDeploymentRequest.Name, "Request was removed successfully.");
                        }
                    }
            }
            catch (Exception ex)
            {
                // Failures are logged and swallowed, so the caller sees the same outcome as a
                // successful delete.
                this.UpdateCallLogMessageStatus($"DeleteDeploymentRequest Error : {ex.Message}");
            }
        }
    }
}
