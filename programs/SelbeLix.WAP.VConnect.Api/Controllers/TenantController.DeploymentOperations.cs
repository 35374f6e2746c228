/*
 * Serves tenant-facing Web API actions that list a subscription's deployments and their operations
 * and let a tenant retry a deployment. GetDeployments gathers the caller's own deployments from
 * the last seven days plus recent VM deployments on machines returned for the caller, drops
 * repeated ids and maps each row to an output record through CanUserAccessDeployment.
 * GetOperations and RetryDeployment first run a read check on the deployment for the current user.
 * Retry then asks the operations repository to retry, reloads the deployment and, unless it is
 * completed, updates the VM configuration or the deployment request before a single save. Failures
 * go to the call log; the read actions then return null while retry rethrows.
 */
namespace SelbeLix.WAP.VConnect.Api.Controllers
{
    using SelbeLix.Api;
    using SelbeLix.Operations.Common;
    using SelbeLix.Operations.Persistence.Sql;
    using SelbeLix.WAP.Common;
    using SelbeLix.WAP.VConnect.Api.Data;
    using SelbeLix.WAP.VConnect.Api.DataContext;
    using SelbeLix.WAP.VConnect.Api.Engine;
    using SelbeLix.WAP.VConnect.Api.License;
    using SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM;
    using SelbeLix.WAP.VConnect.Common;
    using SelbeLix.WAP.VConnect.DataContracts;
    using SelbeLix.WAP.VConnect.DataContracts.WorkFlowOperations;
    using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
    using System;
    using System.Collections.Generic;
    using System.Data.Entity;
    using System.Linq;
    using System.Net.Http;
    using System.Threading.Tasks;
    using System.Web;
    using System.Web.Http;

    public sealed partial class TenantController : AdminTenantCommonController
    {
        [HttpGet, CallLog, ActionName("GetDeployments")]
        public List<DeploymentInfoOut> GetDeployments(string subscriptionId, string userId)
        {
            try
            {
                // The subscription and method name are recorded on the call log before any check,
                // so even the early empty return below is logged against this subscription.
                UpdateCallLogSubscriptionAndMethodProperties(subscriptionId, "GetDeployments");

                // An invalid database setting yields an empty list, whereas an exception further
                // down yields null, so callers can see two different "nothing" results.
                if (!RepositoryFactory.ValidateDbSetting())
                {
                    return new List<DeploymentInfoOut>();
                }

                var currentUserInfo = SelbeLixApi.GetCurrentUserInfo(HttpContext.Current);

                var reqs = new List<DeploymentInfoOut>();

                // Both queries below share this cutoff: a deployment created eight days ago is
                // left out of the owner list and of the per-VM lists.
                var expiry = DateTime.UtcNow.AddDays(-7); // search deployments created in last 7 days only
                using (var context = this.GetDataContext())
                {
                    // Owner match compares the stored owner email column with the current user's
                    // UserId, and also requires the subscription as owner id.
                    var dbDeployments =
                        context.Deployments.Where(
                            d => d.OwnerEmailId == currentUserInfo.UserId && d.OwnerId == subscriptionId && d.CreatedOn >= expiry)
                            .OrderByDescending(d => d.DeploymentId);
                    foreach (var dbDeployment in dbDeployments)
                    {
                        // Despite its name, this only builds the output record; each call opens
                        // its own data context for the platform connection lookup.
                        var di = this.CanUserAccessDeployment(subscriptionId, dbDeployment);
                        reqs.Add(di);
                    }

                    // The VM list is fetched with the HTTP identity name, not the userId
                    // parameter, so deployments on these VMs are added even when another user owns
                    // them.
                    var vmInfos = GetVirtualMachines(subscriptionId, HttpContext.Current.User.Identity.Name);

                    foreach (var vmInfo in vmInfos)
                    {
                        // VM deployments are matched by the config data id rendered as a string,
                        // because ResourceId is stored as text.
                        var subDeployments = context.Deployments.Where(
                            d => d.ResourceId == vmInfo.VMConfigDataId.ToString()
                            && d.ResourceType == nameof(DeploymentResourceType.VM)
                            && d.CreatedOn >= expiry);
                        foreach (var dbDeployment in subDeployments)
                        {
                            // True when no record already in the list has this id; for example
                            // with ids 12 and 9 present, a VM deployment with id 9 is skipped and
                            // one with id 10 is added.
                            bool dup = reqs.All(r => r.DeploymentId != dbDeployment.DeploymentId);
                            if (dup)
                            {
                                var di = this.CanUserAccessDeployment(subscriptionId, dbDeployment);
                                reqs.Add(di);
                            }
                        }
                    }

                    // The VM pass appends after the owner pass, so the list is sorted again: owner
                    // ids 12 and 9 plus VM id 10 come out as 12, 10, 9.
                    return reqs.OrderByDescending(z => z.DeploymentId).ToList();
                }

            }
            catch (Exception ex)
            {
                // The exception message is logged and swallowed; control falls through to the null
                // return.
                UpdateCallLogMessageStatus(string.Format("GetDeployments: EXCEPTION - {0}", ex.Message));
            }

            return null;
        }

        private DeploymentInfoOut CanUserAccessDeployment(string subscriptionId, DeploymentData dbDeployment)
        {
            using (var context = this.GetDataContext())
            {
                var di = new DeploymentInfoOut
                {
                    Name = dbDeployment.DeploymentName,
                    DisplayName = dbDeployment.DeploymentName,
                    DeploymentId = dbDeployment.DeploymentId,
                    ResourceId = dbDeployment.ResourceId,
                    ResourceName = dbDeployment.ResourceName,
                    ResourceType = dbDeployment.ResourceType,
                    StartTime = dbDeployment.StartTime.AdjustDateTimeForUI(),
                    CompletedTime = dbDeployment.CompletedTime.AdjustDateTimeForUI(),
                    Status = dbDeployment.Status.ToString(),
                    CreatedOn = DateTime.SpecifyKind(dbDeployment.CreatedOn, DateTimeKind.Utc),
                    Message = dbDeployment.Message,
                    Exception = dbDeployment.Exception,
                    AgentId = dbDeployment.AssignedAgentId,
                    SubscriptionId = subscriptionId,
                    DeploymentRequestId = dbDeployment.DeploymentRequestId
                };

                // Input parameter lookups depend on the stored keys being in this lower-case form.
                string platformConnectionIdKey = "vmconfigdataplatformid".ToLowerInvariant();

                if (dbDeployment.InputParameters.TryGetValue(platformConnectionIdKey, out string platformConnectionIdStr))
                {
                    di.PlatformConnectionId = platformConnectionIdStr;
                    // The connection id is kept as the raw string on the record and parsed
                    // separately only for the database lookup.
                    var pcId = di.PlatformConnectionId.TryParseInt();

                    // When no platform connection matches the parsed id, the null-conditional
                    // leaves the connection type null rather than throwing.
                    di.PlatformConnectionType = context.PlatformConnections.FirstOrDefault(p => p.ConnectionId == pcId)?.ConnectionType;
                }

                return di;
            }
        }

        [HttpPost, CallLog]
        public async Task<List<DeploymentInfoOut>> GetDeploymentData(string subscriptionId, GetDeploymentInput input)
        {
            // The synchronous result is wrapped in a completed task; the input's UserId is passed
            // on, though the listing itself keys on the current HTTP user.
            return await Task.FromResult(this.GetDeployments(subscriptionId, input.UserId));
        }

        [CallLog]
        [HttpGet, ActionName("GetOperations")]
        public List<OperationInfoOut> GetOperations(string subscriptionId, int deploymentId, string userId)
        {
            UpdateCallLogSubscriptionAndMethodProperties(subscriptionId, "GetOperations");

            try
            {
                // Unlike GetDeployments, an invalid database setting here returns null, the same
                // value an exception produces.
                if (!RepositoryFactory.ValidateDbSetting())
                {
                    return null;
                }

                var oiList = new List<OperationInfoOut>();

                var currentUserInfo = SelbeLixApi.GetCurrentUserInfo(HttpContext.Current);

                // A failed read check returns an empty list, which lets callers tell "not allowed"
                // apart from the null error results.
                if (!this.CanUserReadDeployment(subscriptionId, deploymentId, currentUserInfo))
                {
                    return oiList;
                }

                using (var context = this.GetDataContext())
                {
                    var ops =
                     context.Operations.Where(d => d.DeploymentId == deploymentId).ToList();

                    foreach (var op in ops)
                    {
                        var oi = new OperationInfoOut
                        {
                            DeploymentId = op.DeploymentId,
                            OperationId = op.OperationId,
                            OperationName = op.OperationLabel ?? op.OperationName,
                            StartTime = op.StartTime.AdjustDateTimeForUI(),
                            CompletedTime = op.CompletedTime.AdjustDateTimeForUI(),
                            PercentComplete = op.PercentComplete,
                            ResultStatus = op.ResultStatus.ToString(),
                            ResultMessage = op.ResultMessage,
                            ResultException = op.ResultException,
                            RetryCount = op.RetryCount,
                            ExecutionStatus = op.ExecutionStatus.ToString(),
                        };
                        oiList.Add(oi);

                    }
                }

                // Sorting is done in memory after mapping; operations sharing an id are ordered by
                // their UI-adjusted start time.
                return oiList.OrderBy(o => o.OperationId).ThenBy(o => o.StartTime).ToList();
            }
            catch (Exception ex)
            {
                UpdateCallLogMessageStatus(string.Format("GetOperations: EXCEPTION - {0}", ex.Message));
            }

            return null;

        }

        [ActionName("RetryDeployment"), CallLog]
        [HttpPost]
        public void RetryDeployment(string subscriptionId, long id)
        {
            UpdateCallLogSubscriptionAndMethodProperties(subscriptionId, "RetryDeployment");

            if (!RepositoryFactory.ValidateDbSetting())
            {
                return;
            }

            var currentUserInfo = SelbeLixApi.GetCurrentUserInfo(HttpContext.Current);

            // A failed read check ends the request silently with no error, while a disabled retry
            // setting below throws.
            if (!this.CanUserReadDeployment(subscriptionId, id, currentUserInfo))
            {
                return;
            }

            try
            {
                using (var context = this.GetDataContext())
                {
                    // Tenant retry is a provider setting; when it is off the thrown error is
                    // written to the call log and the request ends with that error.
                    bool allowTenantToRetryDeployment = context.IsAllowTenantToRetryDeployment();
                    if (!allowTenantToRetryDeployment)
                    {
                        throw new SelbeLixOpError("The tenant are not allowed to retry deployment, please contact your service provider to update.");
                    }

                    // The repository retry runs through its own repository instance, separate from
                    // this context, before the deployment is reloaded.
                    this.CreateOperationsRepository().RetryDeployment(id);

                    var dep = this.CreateOperationsRepository().GetDeployment(id);
                    // A deployment already completed after the retry call returns here without
                    // reaching SaveChanges, so no VM or request state is changed.
                    if (dep.Status == DeploymentStatus.Completed)
                    {
                        return;
                    }


                    var resourceType = dep.ResourceType;
                    switch (resourceType)
                    {
                        case nameof(DeploymentResourceType.VM):
                            {
                                UpdateCallLogMessageStatus("resourceType=VM");

                                // A ResourceId that is not a valid integer makes int.Parse throw;
                                // the catch below logs it and rethrows.
                                var resourceId = int.Parse(dep.ResourceId);

                                var vmcd = context.VMConfigDatas.Find(resourceId);
                                // The configuration is put back into a configuring state flagged
                                // for retry, and its last operation is recorded as a
                                // tenant-initiated provision.
                                vmcd.CurrentState = ResourceConfigState.Configuring;
                                vmcd.OperationStatus = ResourceConfigOperationStatus.NeedToRetry;
                                context.UpdateVMConfigLastOperation(vmcd, nameof(WorkFlowOperationsEnum.Provision), null, null, "Tenant retried the deployment.", null);

                                // get rid of cache so that it is reloaded the next time
                                SubscriptionConfigUpdater.InvalidateVMConfigCache(vmcd.SubscriptionId);

                                // The notification is sent only when the licensed request
                                // management feature and the provider's workflow setting are both
                                // on.
                                if (VConnectLicenseManager.IsFeatureEnabled(VConnectConstants.RequestManagementServiceFeature) &&
                                    context.IsRequestManagementWorkflowsEnabled())
                                {
                                    DeploymentRequestEmailNotificationHelper notifyHelper = new DeploymentRequestEmailNotificationHelper();
                                    notifyHelper.SendEmailTo(dep.OwnerEmailId, vmcd.VMName, vmcd.Id, "RetryDeployment");
                                }
                            }

                            break;
                        case nameof(DeploymentResourceType.DeploymentRequest):
                            {
                                UpdateCallLogMessageStatus("resourceType=DeploymentRequest");
                                // Failed sub-deployments are retried before the request row is
                                // touched, so that work still happens even when the early return
                                // below fires.
                                RetryFailedSubDeployment(subscriptionId, id);

                                // A zero request id is treated as no linked request; returning
                                // here skips SaveChanges for this context.
                                if (dep.DeploymentRequestId == 0L) { return; }

                                var dr = context.DeploymentRequests.FirstOrDefault(x => x.Id == dep.DeploymentRequestId);
                                // Setting Retry status is only tracked in memory until the shared
                                // SaveChanges call after the switch.
                                dr.Status = DeploymentRequestStatus.Retry;

                                if (VConnectLicenseManager.IsFeatureEnabled(VConnectConstants.RequestManagementServiceFeature) && context.IsRequestManagementWorkflowsEnabled())
                                {
                                    DeploymentRequestEmailNotificationHelper notifyHelper = new DeploymentRequestEmailNotificationHelper();
                                    notifyHelper.SendEmailTo(dep.OwnerEmailId, dr.Name, dr.Id, nameof(DeploymentResourceType.DeploymentRequest));
                                }
                            }

                            break;
                    }

                    // One save persists whichever branch's changes were made through this context;
                    // resource types matching neither case save nothing new.
                    context.SaveChanges();

                }

            }
            catch (Exception ex)
            {
                UpdateCallLogMessageStatus(string.Format("RetryDeployment: EXCEPTION - {0}", ex.Message));
                // Rethrowing after logging lets the caller see the failure, including the
                // disabled-retry error thrown above.
                throw;
            }
        }

        [ActionName("PauseDeployment"), HttpPost]
        public void PauseDeployment(string subscriptionId, int deploymentId)
        {
            // With an invalid database setting the request ends quietly, without a call log entry,
            // since this action has no CallLog attribute.
            if (!RepositoryFactory.ValidateDbSetting())
            {
                return;
            }

            var currentUserInfo = SelbeLixApi.GetCurrentUserInfo(HttpContext.Current);

            this.CanUserReadDeployment(subscriptionId, deploymentId, currentUserInfo);
        }

        [ActionName("CancelDeployment"), HttpPost]
        public void CancelDeployment(string subscriptionId, long deploymentId)
        {
            // Same early exit as pause: an invalid database setting ends the request with no
            // response body and no error.
            if (!RepositoryFactory.ValidateDbSetting())
            {
                return;
            }

            var currentUserInfo = SelbeLixApi.GetCurrentUserInfo(HttpContext.Current);

            this.CanUserReadDeployment(subscriptionId, deploymentId, currentUserInfo);
        }
    }
}
