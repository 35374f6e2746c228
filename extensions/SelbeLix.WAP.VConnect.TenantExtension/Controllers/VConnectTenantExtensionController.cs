/*
 * Exposes the tenant portal's server-side actions as async MVC actions: deployments, deployment
 * and service requests, user groups, resource templates, resource groups, virtual networks,
 * virtual machines, snapshots and VM operations. Each action forwards to the shared ClientFactory
 * client and wraps the reply as JSON, a JSON data set or a file. Single-subscription actions take
 * a subscriptionId from the request, mostly check it with Requires, and let client exceptions
 * escape. List actions instead read every subscription id of the current request, query each one
 * in turn or in parallel, merge the results, and report per-subscription failures as
 * PartialDataError entries instead of failing the whole call. The controller has no fields, so
 * nothing is shared between requests; parallel merges share one lock object per call.
 */
namespace SelbeLix.WAP.VConnect.TenantExtension.Controllers
{
    using SelbeLix.Common;
    using SelbeLix.WAP.Common;
    using SelbeLix.WAP.Common.VConnect;
    using SelbeLix.WAP.PortalCommon.VConnect;
    using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
    using SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM;
    using SelbeLix.WAP.VConnect.DataContracts;
    using SelbeLix.WAP.VConnect.DataContracts.Deployments;
    using SelbeLix.WAP.VConnect.DataContracts.ResourceGroups;
    using SelbeLix.WAP.VConnect.DataContracts.ResourceTemplates;
    using SelbeLix.WAP.VConnect.DataContracts.RequestManagement;
    using SelbeLix.WAP.VConnect.DataContracts.Roles;
    using SelbeLix.WAP.VConnect.DataContracts.ServiceRequests;
    using SelbeLix.WAP.VConnect.DataContracts.UserGroups;
    using SelbeLix.WAP.VConnect.ApiClient.DataContracts.Snapshots;
    using SelbeLix.WAP.VConnect.Public.Contracts;
    using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
    using Microsoft.Azure.Portal;
    using Microsoft.Azure.Portal.Configuration;
    using Microsoft.Azure.Portal.Controllers;
    using Microsoft.Azure.Portal.ExtensionCore;
    using Microsoft.Azure.Portal.Models;
    using Microsoft.Azure.Portal.Monitoring.Data;
    using Microsoft.Azure.Portal.ServerExtension.VConnect.Utilities;
    using Microsoft.WindowsAzure.Management.Monitoring.ResourceProvider.DataContracts;
    using Microsoft.WindowsAzure.Management.Monitoring.Rest.DataContracts;
    using Microsoft.WindowsAzure.Server.ExtensionCommon.Client;
    using Microsoft.WindowsAzure.Server.ExtensionCommon.Request;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Text;
    using System.Threading.Tasks;
    using System.Web;
    using System.Web.Mvc;
    using System.Web.Script.Serialization;
    using System.Xml;
    using Trisul.Workflows.Contracts.Models.RequestForm;
    using RemoteScriptSource = SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM.RemoteScriptSource;
    using ParameterScriptInput = SelbeLix.WAP.VConnect.DataContracts.ParameterScriptInput;

    /// <summary>
    /// Applies to every action below: HTTPS is required and no output caching is done, so repeated
    /// calls always reach the client. Actions that throw do not catch locally and leave the
    /// exception to the PortalExceptionHandler attribute.
    /// </summary>
    [RequireHttps]
    [OutputCache(Location = System.Web.UI.OutputCacheLocation.None)]
    [PortalExceptionHandler]
    public sealed class VConnectTenantExtensionController : ExtensionController
    {
        #region VM Usage Metrics methods

        #region public controller methods.

        /// <summary>
        /// Routed as GetVMUsageMetrics, so renaming the method does not change the URL the portal
        /// calls. Argument checks throw to the caller. Any error while fetching or shaping the
        /// metrics is logged and answered with an empty JsonResult, which the client sees as no
        /// data, not as an error.
        /// </summary>
        [ActionName("GetVMUsageMetrics")]
        [HttpPost]
        public async Task<JsonResult> GetResourceUsageMetrics(string subscriptionId, int vmConfigDataId, string timeRange, string timeGrain)
        {
            Requires.Argument<string>("subscriptionId", subscriptionId).NotNullOrEmpty().ValidSubscriptionId();

            // Ids must be positive: 0 or -5 both throw here, before any remote call.
            if (vmConfigDataId <= 0)
            {
                throw new Exception("Argument null: vmConfigDataId");
            }

            Requires.Argument<string>("timeRange", timeRange).NotNullOrEmpty();

            // Created before the try so it can still be returned, with no Data set, if the fetch
            // below fails.
            var jsonResult = new JsonResult();

            try
            {
                var metrics = await this.GetVMUsageMetricsInternal(subscriptionId, vmConfigDataId, timeRange, timeGrain);


                // Wrapped in a dictionary so the JSON body is an object with a Metrics array, such
                // as {"Metrics":[...]}, and not a bare array.
                Dictionary<string, object> data = new Dictionary<string, object>();
                data["Metrics"] = metrics.ToArray();

                jsonResult = this.Json(data);
            }
            catch (Exception ex)
            {
                EventLogLogger.LogWarning("GetResourceUsageMetrics: Error : {0}", ex);
            }
            return jsonResult;
        }

        /// <summary>
        /// Builds the request window from two ISO 8601 durations, fetches the raw metric sets for
        /// one VM, and turns them into chart view models. A remote failure is logged and yields an
        /// empty list, and so does an empty reply.
        /// </summary>
        private async Task<List<MetricSetViewModel>> GetVMUsageMetricsInternal(string subscriptionId, int vmConfigDataId, string timeRange, string timeGrain)
        {
            var resourceMetricSets = new List<ResourceMetricSet>();

            // XmlConvert parses ISO 8601 durations: "PT1H" gives one hour and "P1D" one day. Both
            // parses sit outside this method's try, so a malformed value throws FormatException up
            // to GetResourceUsageMetrics, which logs it.
            var resourceMetricsTrimBy = XmlConvert.ToTimeSpan(timeRange);
            var timeGrain2 = System.Xml.XmlConvert.ToTimeSpan(timeGrain);

            // The current UTC time goes through the Trim extension with the grain's length in
            // ticks (a PT5M grain is 3,000,000,000 ticks). The result is then marked as Utc, so
            // its kind is explicit whatever Trim returns.
            DateTime now = DateTime.UtcNow.Trim(timeGrain2.Ticks);
            now = DateTime.SpecifyKind(now, DateTimeKind.Utc);

            List<MetricSetViewModel> models = new List<MetricSetViewModel>();

            try
            {
                VMMetricRequest input = new VMMetricRequest();
                input.VMConfigId = vmConfigDataId;
                // The window ends at the trimmed now and reaches back the whole time range. With
                // timeRange PT1H and now at 10:00, StartTime is 09:00 and EndTime is 10:00.
                input.StartTime = now - resourceMetricsTrimBy;
                input.EndTime = now;
                input.TimeGrain = timeGrain2;


                resourceMetricSets = await ClientFactory.SelbeLixClient.GetVMUsageMetricsAsync(subscriptionId, input);
            }
            catch (Exception ex)
            {
                // Failures are swallowed after logging, so the caller cannot tell a remote error
                // from a VM that has no data.
                EventLogLogger.LogWarning("GetVMUsageMetricsInternal: Error : {0}", ex);
                return models;
            }

            // Both bounds stay at DateTime's default unless a reply arrives, and they are read
            // only when the reply is non-empty.
            DateTime rangeStart = new DateTime();
            DateTime rangeEnd = new DateTime();

            if (resourceMetricSets.Count > 0)
            {
                // The gap-filling range comes from the first set only: its StartTime and the
                // TimeCreated of its last payload point. Every other set is filled against these
                // same bounds.
                rangeStart = resourceMetricSets[0].StartTime;
                rangeEnd = resourceMetricSets[0].Payload.LastOrDefault().TimeCreated;
            }
            else
            {
                EventLogLogger.LogWarning("GetVMUsageMetricsInternal: Received zero resource metrics.");
            }

            if (resourceMetricSets.Count > 0)
            {
                // FillGaps takes the sets and the range and returns MetricSet items. Each item
                // becomes a view model that is marked selected and stamped with the requested
                // range. Its gap mode is set to the FillWithNone name as a string, and Name is
                // copied into DisplayName.
                MetricPayloadHelper.FillGaps(resourceMetricSets, rangeStart, rangeEnd).ForEach(delegate(MetricSet rm)
                {
                    MetricSetViewModel viewModel = new MetricSetViewModel(rm);
                    viewModel.IsSelected = true;
                    viewModel.TimeRange = resourceMetricsTrimBy;
                    // ToLocalTime uses the web server's time zone, not the browser's. A Utc value
                    // is shifted, and a value already of Local kind is returned unchanged.
                    viewModel.StartTime = viewModel.StartTime.ToLocalTime();
                    viewModel.ChartGapFillingBehavior = ChartGapFillingBehavior.FillWithNone.ToString();
                    viewModel.DisplayName = viewModel.Name;
                    models.Add(viewModel);
                });
            }

            return models;
        }

        #endregion

        #region Helper methods

        private JsonException HandleException(Exception exception)
        {
            return new JsonException(exception.Message, exception, HttpStatusCode.InternalServerError);
        }

        #endregion

        #endregion

        #region Deployment methods

        /// <summary>
        /// Collects deployments from every subscription of the current request, one subscription
        /// after another. A failing subscription adds a PartialDataError and the loop goes on, so
        /// the reply holds whatever succeeded. isComplete is true in every case; failures show only
        /// in partialErrors. The callContext parameter is not read.
        /// </summary>
        [HttpPost]
        [ActionName("GetDeployments")]
        public async Task<JsonResult> GetDeployments(ExpCallContext callContext)
        {
            var subscriptionIds = PartnerUtil.GetSubscriptionIdsForCurrentRequest();

            // Having no subscription at all is the one case that fails the whole request.
            if (subscriptionIds == null || subscriptionIds.Length == 0)
            {
                throw new HttpException("Subscription Ids not found");
            }

            var allDeployments = new List<DeploymentInfoOut>();
            var partialErrors = new List<PartialDataError>();

            try
            {
                foreach (string currentSubscriptionId in subscriptionIds)
                {
                    try
                    {
                        List<DeploymentInfoOut> deployments = await ClientFactory.SelbeLixClient.GetDeploymentsAsync(currentSubscriptionId);

                        // A null list from the client is skipped and not treated as an error.
                        if (deployments != null)
                        {
                            allDeployments.AddRange(deployments);
                        }
                    }
                    catch (Exception ex)
                    {
                        partialErrors.Add(new PartialDataError("Error getting deployments for subscription: " + currentSubscriptionId, ex));
                    }
                }
            }
            catch (TaskCanceledException)
            {
            }

            return this.JsonDataSet(
                                    allDeployments,
                                    isComplete: true,
                                    partialErrors: partialErrors);
        }

        /// <summary>
        /// Any failure yields an empty operations list with no partial errors, so the caller sees
        /// an empty grid instead of an error.
        /// </summary>
        [HttpPost]
        [ActionName("GetOperations")]
        public async Task<JsonResult> GetOperations(string subscriptionId,int deploymentId)
        {
            try
            {
                List<OperationInfoOut> operations = await ClientFactory.SelbeLixClient.GetOperationsAsync(subscriptionId, deploymentId);

                return this.JsonDataSet(
                    operations,
                    isComplete: true,
                    partialErrors: null);
            }
            catch (Exception)
            {
                return this.JsonDataSet(
                    new List<OperationInfoOut>(),
                    isComplete: true,
                    partialErrors: null);
            }
          }

       /// <summary>
       /// Retry, pause and cancel do no local validation: the arguments go straight to the client,
       /// and a client exception escapes. On success the body is only a fixed status string.
       /// </summary>
       [HttpPost]
        [ActionName("RetryDeployment")]
        public async Task<JsonResult> RetryDeployment(string subscriptionId, long id)
        {
            await ClientFactory.SelbeLixClient.RetryDeploymentAsync(subscriptionId, id);
            return this.Json("Sucesss");
        }

       [HttpPost]
       [ActionName("PauseDeployment")]
       public async Task<JsonResult> PauseDeployment(string subscriptionId, long id)
        {
            await ClientFactory.SelbeLixClient.PauseDeploymentAsync(subscriptionId, id);
            return this.Json("Sucesss");
        }

       [HttpPost]
       [ActionName("CancelDeployment")]
        public async Task<JsonResult> CancelDeployment(string subscriptionId, long id)
        {
            await ClientFactory.SelbeLixClient.CancelDeploymentAsync(subscriptionId, id);
            return this.Json("Sucesss");
        }
        #endregion

        #region Tenant Deployment action methodss

        /// <summary>
        /// The client's reply is serialized as plain JSON, not as a data set.
        /// </summary>
        [HttpPost]
        [ActionName("GetTenantDeploymentParams")]
        public async Task<JsonResult> GetTenantDeploymentParams(string subscriptionId,long vmConfigId)
        {
            var result = await ClientFactory.SelbeLixClient.GetTenantDeploymentParams(subscriptionId, vmConfigId);
            return Json(result);
        }

        [HttpPost]
        [ActionName("GetDeploymentData")]
        public async Task<JsonResult> GetDeploymentData(string subscriptionId,GetDeploymentInput input)
        {
            var result = await ClientFactory.SelbeLixClient.GetDeploymentData(subscriptionId,input);
            return Json(result);
        }

        #endregion

        #region Tenant Deployment Request management methods

        /// <summary>
        /// Returns the stored tenant parameters of one deployment request, wrapped as a data set
        /// with no partial errors.
        /// </summary>
        [HttpPost]
        [ActionName("GetTenantDeploymentRequestParams")]
        public async Task<JsonResult> GetTenantDeploymentRequestParams(string subscriptionId, long deploymentRequestId)
        {
            var result = await ClientFactory.SelbeLixClient.GetTenantDeploymentRequestParams(subscriptionId, deploymentRequestId);

            return this.JsonDataSet(
               result,
               isComplete: true,
               partialErrors: null);
        }

        /// <summary>
        /// Uses the same per-subscription loop as GetDeployments, then removes duplicate requests
        /// by DeploymentRequestId.
        /// </summary>
        [HttpPost]
        [ActionName("GetDeploymentRequests")]
        public async Task<JsonResult> GetDeploymentRequests(ExpCallContext callContext)
        {
            var subscriptionIds = PartnerUtil.GetSubscriptionIdsForCurrentRequest();

            if (subscriptionIds == null || subscriptionIds.Length == 0)
            {
                throw new HttpException("Subscription Ids not found");
            }

            var allDeploymentRequests = new List<DeploymentRequestInfoOut>();
            var partialErrors = new List<PartialDataError>();

            try
            {
                foreach (string currentSubscriptionId in subscriptionIds)
                {
                    try
                    {
                        List<DeploymentRequestInfoOut> deploymentRequests = await ClientFactory.SelbeLixClient.GetDeploymentRequestsAsync(currentSubscriptionId);

                        if (deploymentRequests != null)
                        {
                            allDeploymentRequests.AddRange(deploymentRequests);
                        }
                    }
                    catch (Exception ex)
                    {
                        partialErrors.Add(new PartialDataError("Error getting deployment requests for subscription: " + currentSubscriptionId, ex));
                    }
                }
            }
            catch (TaskCanceledException)
            {
            }

            // A request can come back under more than one subscription. Grouping keeps the first
            // occurrence of each id, in subscription order: id 7 returned for subscription A and
            // then B keeps A's copy. The list order follows the order in which each id first
            // appears.
            allDeploymentRequests = allDeploymentRequests.GroupBy(x => x.DeploymentRequestId).Select(y => y.First()).ToList();

            return this.JsonDataSet(
                                    allDeploymentRequests,
                                    isComplete: true,
                                    partialErrors: partialErrors);
        }

        /// <summary>
        /// Takes one subscription and checks it only for null, so an empty string is passed on to
        /// the client.
        /// </summary>
        [HttpPost]
        [ActionName("GetDeploymentRequestApprovals")]
        public async Task<JsonResult> GetDeploymentRequestApprovals(string subscriptionId)
        {
            if (subscriptionId == null)
            {
                throw new HttpException("Subscription Id not found");
            }

            try
            {
                List<PromptInfoOut> prompts = await ClientFactory.SelbeLixClient.GetDeploymentRequestApprovals(subscriptionId);

                // Several prompts can share one deployment request, and only the first prompt per
                // DeploymentRequestId is kept. For example, three prompts for request 12 become
                // the first of them in the client's order.
                prompts = prompts.GroupBy(x => x.DeploymentRequestId).Select(y => y.First()).ToList();

                return this.Json(prompts);
            }
            catch (Exception exp)
            {
                // Any failure is rethrown as a new Exception that carries only the original
                // message text, so the original exception type is not passed on.
                throw new Exception(string.Format("Error getting deployment request approvals. Exception: {0}",exp.Message));
            }

        }

        /// <summary>
        /// Has no ActionName attribute, so the route uses the method name GetDeploymentRequestData.
        /// </summary>
        [HttpPost]

        public async Task<JsonResult> GetDeploymentRequestData(string subscriptionId,GetDeploymentInput input)
        {
            Requires.Argument<string>("subscriptionId", subscriptionId).ValidSubscriptionId();

            if (input == null)
            {
                throw new Exception("Argument null: CreateDeploymentRequestInput");
            }

            var result = await ClientFactory.SelbeLixClient.GetDeploymentRequestData(subscriptionId,input);
            return this.Json(result);
        }

        [HttpPost]
        [ActionName("GetDeploymentRequestDetails")]
        public async Task<JsonResult> GetDeploymentRequestDetails(string subscriptionId, long deploymentRequestId)
        {
            // The client looks up the request form for deploymentRequestId, and the reply is
            // returned as plain JSON.
            var result = await ClientFactory.SelbeLixClient.GetRequestFormForDeploymentRequestId(subscriptionId,deploymentRequestId);
            
            return this.Json(result);
        }

        [HttpPost]
        [ActionName("DeploymentRequestApprovalData")]
        public async Task<JsonResult> DeploymentRequestApprovalData(string subscriptionId, long deploymentRequestId)
        {

            var result = await ClientFactory.SelbeLixClient.DeploymentRequestApprovalData(subscriptionId,deploymentRequestId);
            return this.JsonDataSet(
               result,
               isComplete: true,
               partialErrors: null);
        }

        [HttpPost]
        [ActionName("DeploymentRequestResponseOperation")]
        public async Task<JsonResult> DeploymentRequestResponseOperation(string subscriptionId,PromptResponseInput input)
        {
            await ClientFactory.SelbeLixClient.UpdatePrompt(subscriptionId,input);
            return this.Json("Sucesss");
        }

        /// <summary>
        /// Turns an approved request into a deployment and returns the new DeploymentInfoOut as a
        /// data set.
        /// </summary>
        [HttpPost]
        [ActionName("DeployApprovedDeploymentRequest")]
        public async Task<JsonResult> DeployApprovedDeploymentRequest(string subscriptionId, DeployDeploymentRequestInput input)
        {
            Requires.Argument<string>("subscriptionId", subscriptionId).ValidSubscriptionId();

            DeploymentInfoOut deploymentInfoOut = await ClientFactory.SelbeLixClient
                .DeployApprovedDeploymentRequest(subscriptionId, input);
            return this.JsonDataSet(
                    deploymentInfoOut,
                    isComplete: true,
                    partialErrors: null);
        }

        [HttpPost]
        [ActionName("DeleteDeploymentRequest")]
        public async Task<JsonResult> DeleteDeploymentRequest(string subscriptionId, long deploymentRequestId)
        {
            await ClientFactory.SelbeLixClient.DeleteDeploymentRequestAsync(subscriptionId, deploymentRequestId);
            return this.Json("Sucesss");
        }

        /// <summary>
        /// The checks run in order, first the subscription id and then a null input, both before
        /// the client is called. On success the body is the string success.
        /// </summary>
        [HttpPost]
        [ActionName("EditDeploymentRequest")]
        public async Task<JsonResult> EditDeploymentRequest(int deploymentRequestId, string subscriptionId, CreateDeploymentRequestInput input)
        {
            Requires.Argument<string>("subscriptionId", subscriptionId).ValidSubscriptionId();

            if (input == null)
            {
                throw new Exception("Argument null: CreateDeploymentRequestInput");
            }

            await ClientFactory.SelbeLixClient.EditDeploymentRequestAsync(deploymentRequestId,subscriptionId,input);
            return this.Json("success");
        }

        /// <summary>
        /// Returns the options the create-request form needs for one subscription.
        /// </summary>
        [HttpPost]
        public async Task<JsonResult> GetDeploymentRequestCreateOptions(string subscriptionId)
        {
            Requires.Argument<string>("subscriptionId", subscriptionId).ValidSubscriptionId();

            var deploymentRequestCreateOptionsJson =
                await ClientFactory.SelbeLixClient.GetDeploymentRequestCreateOptions(subscriptionId);
            return Json(deploymentRequestCreateOptionsJson);
        }

        [HttpPost]
        [ActionName("ApproveDeploymentRequest")]
        public async Task<JsonResult> ApproveDeploymentRequest(string subscriptionId, long deploymentRequestId)
        {
            await ClientFactory.SelbeLixClient.ApproveDeploymentRequestAsync(subscriptionId, deploymentRequestId);
            return this.Json("Sucesss");
        }

        /// <summary>
        /// Routed as DenyDeploymentRequest although the method is named DeclineDeploymentRequest,
        /// so the portal must call the action name.
        /// </summary>
        [HttpPost]
        [ActionName("DenyDeploymentRequest")]
        public async Task<JsonResult> DeclineDeploymentRequest(string subscriptionId, long deploymentRequestId)
        {
            await ClientFactory.SelbeLixClient.DenyDeploymentRequestAsync(subscriptionId, deploymentRequestId);
            return this.Json("Sucesss");
        }

        /// <summary>
        /// Create and cost estimate both take CreateDeploymentRequestInput and run the same two
        /// checks. The client's reply is returned as plain JSON.
        /// </summary>
        [HttpPost]
        public async Task<JsonResult> CreateDeploymentRequest(string subscriptionId, CreateDeploymentRequestInput input)
        {
            Requires.Argument<string>("subscriptionId", subscriptionId).ValidSubscriptionId();

            if (input == null)
            {
                throw new Exception("Argument null: CreateDeploymentRequestInput");
            }

            var result = await ClientFactory.SelbeLixClient.CreateDeploymentRequestAsync(subscriptionId,input);
            return Json(result);
        }

        [HttpPost]
        public async Task<JsonResult> GetDeploymentRequestCostEstimate(string subscriptionId, CreateDeploymentRequestInput input)
        {
            Requires.Argument<string>("subscriptionId", subscriptionId).ValidSubscriptionId();

            if (input == null)
            {
                throw new Exception("Argument null: CreateDeploymentRequestInput");
            }

            var result = await ClientFactory.SelbeLixClient.GetDeploymentRequestCostEstimate(subscriptionId, input);
            return Json(result);
        }

        [HttpPost]
        [ActionName("CloseDeploymentRequest")]
        public async Task<JsonResult> CloseDeploymentRequest(string subscriptionId, long id)
        {
            await ClientFactory.SelbeLixClient.CloseDeploymentRequestAsync(subscriptionId, id);
            return this.Json("Sucesss");
        }

        /// <summary>
        /// Returns a hand-serialized JSON string instead of a JsonResult, and all errors are
        /// caught, so the HTTP status stays at the default success code. The outcome travels in the
        /// body. On success MessageToDisplay is the client's reply, Message is 200 and Error is
        /// null. On any failure MessageToDisplay holds the exception message and Message is 500.
        /// </summary>
        [HttpPost]
        [ActionName("UploadAttachments")]
        public async Task<string> UploadAttachments(string subscriptionId, long requestFormId, long? attachmentId, bool isCreateMode)
        {

            string response = null;
            int statusCode = 200;

            try
            {
                Stream content = null;
                // The upload is read inside the try, so a missing or oversized file is reported in
                // the body and not thrown.
                var fileName = ReadStreamFromFileUpload(out content);
                // The request's own upload stream is handed on, not copied, so the client call has
                // to read it while the request is still open.
                var attachmentData = new SelbeLix.WAP.VConnect.DataContracts.Deployments.DeploymentRequestAttachmentData()
                {
                    Name = fileName,
                    StreamContent = content,
                    RequestFormId = requestFormId,
                    AttachmentId = attachmentId,
                    IsCreateMode = isCreateMode
                };

                response = await ClientFactory.SelbeLixClient.UploadAttachmentsAsync(subscriptionId, attachmentData);
                statusCode = 200;
            }
            catch (Exception exp)
            {
                response = exp.Message;
                statusCode = 500;
            }

            var statusReturnData = new
            {
                MessageToDisplay = response,
                Message = statusCode,
                Error = (string)null
            };

            var output = JavaScriptSerializerExtensions.CreateJavaScriptSerializer().Serialize(statusReturnData);
            return output;
        }

        /// <summary>
        /// Always served as application/pdf under the caller-supplied name, whatever bytes the
        /// client returns.
        /// </summary>
        [HttpGet]
        [ActionName("DownloadAttachment")]
        public async Task<FileContentResult> DownloadAttachment(string subscriptionId, long attachmentId, string name)
        {
            Requires.Argument<string>("subscriptionId", subscriptionId).ValidSubscriptionId();

            var attachmentData = await ClientFactory.SelbeLixClient.DownloadAttachment(subscriptionId, attachmentId);
            return File(attachmentData.FileContents, "application/pdf", name);
        }

        /// <summary>
        /// Uses only the first posted file. Any extra files are ignored, and having no file at all
        /// throws.
        /// </summary>
        private string ReadStreamFromFileUpload(out Stream streamContent)
        {
            if (Request.Files.Count > 0)
            {
                HttpPostedFileBase file = Request.Files[0];

                // 10 * 2^20 is 10,485,760 bytes. Because the check is strictly greater than, a
                // file of exactly that size is accepted and one a single byte larger is rejected.
                if(file.ContentLength > 10 * (int)Math.Pow(2, 20)) // 10MB Limit
                {
                    throw new Exception("File size is too big");
                }

                streamContent = file.InputStream;
                return file.FileName;
            }
            throw new Exception("No file found to upload");
        }

        #endregion

        #region Service Request Method

        /// <summary>
        /// Lists the service request commands for one connection, with no local validation.
        /// </summary>
        [HttpPost]
        [ActionName("GetServiceRequestCommands")]
        public async Task<JsonResult> GetServiceRequestCommands(string subscriptionId,int connectionId)
        {
            var resourceCommands = await ClientFactory.SelbeLixClient.GetServiceRequestCommands(subscriptionId, connectionId);
            return Json(resourceCommands);
        }

        [HttpPost]
        public async Task<JsonResult> CreateServiceRequest(string subscriptionId, ServiceRequestInput input)
        {
            Requires.Argument<string>("subscriptionId", subscriptionId).ValidSubscriptionId();

            if (input == null)
            {
                throw new Exception("Argument null: ServiceRequestInput");
            }

            var result = await ClientFactory.SelbeLixClient.CreateServiceRequestAsync(subscriptionId, input);
            return Json(result);
        }

        /// <summary>
        /// Validates in the same way as create, then sends ServiceRequestTenantParamsInput and
        /// returns the client's reply.
        /// </summary>
        [HttpPost]
        public async Task<JsonResult> UpdateServiceRequest(string subscriptionId, ServiceRequestTenantParamsInput input)
        {
            Requires.Argument<string>("subscriptionId", subscriptionId).ValidSubscriptionId();

            if (input == null)
            {
                throw new Exception("Argument null: ServiceRequestInput");
            }

            var result = await ClientFactory.SelbeLixClient.UpdateServiceRequestAsync(subscriptionId, input);
            return Json(result);
        }

        [HttpPost]
        [ActionName("GetServiceRequestParameters")]
        public async Task<JsonResult> GetServiceRequestParameters(string subscriptionId, long serviceRequestId)
        {
            var serviceRequestTenantParamsOut = await ClientFactory.SelbeLixClient.GetServiceRequestParameters(subscriptionId, serviceRequestId);
            return Json(serviceRequestTenantParamsOut);
        }

        /// <summary>
        /// Service requests come back as DeploymentRequestInfoOut and are merged per subscription
        /// like deployment requests, but duplicate ids are not removed.
        /// </summary>
        [HttpPost]
        [ActionName("GetServiceRequests")]
        public async Task<JsonResult> GetServiceRequests(ExpCallContext callContext)
        {
            var subscriptionIds = PartnerUtil.GetSubscriptionIdsForCurrentRequest();

            if (subscriptionIds == null || subscriptionIds.Length == 0)
            {
                throw new HttpException("Subscription Ids not found");
            }

            var allServiceRequests = new List<DeploymentRequestInfoOut>();
            var partialErrors = new List<PartialDataError>();

            try
            {
                foreach (string currentSubscriptionId in subscriptionIds)
                {
                    try
                    {
                        List<DeploymentRequestInfoOut> serviceRequests = await ClientFactory.SelbeLixClient.GetServiceRequestsAsync(currentSubscriptionId);

                        if (serviceRequests != null)
                        {
                            allServiceRequests.AddRange(serviceRequests);
                        }
                    }
                    catch (Exception ex)
                    {
                        partialErrors.Add(new PartialDataError("Error getting service requests for subscription: " + currentSubscriptionId, ex));
                    }
                }
            }
            catch (TaskCanceledException)
            {
            }

            return this.JsonDataSet(
                                    allServiceRequests,
                                    isComplete: true,
                                    partialErrors: partialErrors);
        }

        #endregion

        #region User Group Methods

        /// <summary>
        /// Each subscription is queried together with HttpContext.User.Identity.Name, the signed-in
        /// user's name. A failure is written to the event log as an error and also reported as a
        /// partial error.
        /// </summary>
        [HttpPost]
        public async Task<JsonResult> GetUserGroups(ExpCallContext callContext)
        {
            var subscriptionIds = PartnerUtil.GetSubscriptionIdsForCurrentRequest();

            if (subscriptionIds == null || subscriptionIds.Length == 0)
            {
                throw new HttpException("Subscription Ids not found");
            }

            var allUserGroups = new List<UserGroupInfo>();
            var partialErrors = new List<PartialDataError>();

            try
            {
                foreach (string currentSubscriptionId in subscriptionIds)
                {
                    try
                    {
                        List<UserGroupInfo> userGroups = await ClientFactory.SelbeLixClient.GetUserGroups(currentSubscriptionId, HttpContext.User.Identity.Name);
                        if (userGroups != null)
                        {
                            allUserGroups.AddRange(userGroups);
                        }
                    }
                    catch (Exception exception)
                    {
                        EventLogLogger.LogError(string.Format("Exception in retrieving user groups for subscription: {0}.\nException:\n {1}", currentSubscriptionId, exception.ToString()));
                        AddPartialError(currentSubscriptionId, partialErrors, exception, "User Groups");
                    }
                }
            }
            catch (TaskCanceledException)
            {
            }

            return this.JsonDataSet(
                allUserGroups,
                isComplete: true,
                partialErrors: partialErrors);
        }

        /// <summary>
        /// The subscriptions list goes to the client together with the validated subscriptionId.
        /// The list itself is not checked here and may arrive null.
        /// </summary>
        [HttpPost]
        [ActionName("GetCreateUserGroupOptions")]
        public async Task<JsonResult> GetCreateUserGroupOptions(string subscriptionId, List<string> subscriptions)
        {
            Requires.Argument<string>("subscriptionId", subscriptionId).ValidSubscriptionId();

            var createUserGroupOptions =
                await ClientFactory.SelbeLixClient.GetCreateUserGroupOptions(subscriptionId, subscriptions);

            return Json(createUserGroupOptions);
        }

        /// <summary>
        /// Create, update and delete all send the whole UserGroupInput and answer with the string
        /// Success; a client exception escapes.
        /// </summary>
        [HttpPost]
        [ActionName("CreateUserGroup")]      
        public async Task<JsonResult> CreateUserGroup(string subscriptionId, UserGroupInput input)
        {
            Requires.Argument<string>("subscriptionId", subscriptionId).ValidSubscriptionId();

           await ClientFactory.SelbeLixClient.CreateUserGroup(subscriptionId, input); 

            return Json("Success");
        }

        [HttpPost]
        [ActionName("UpdateUserGroup")]
        public async Task<JsonResult> UpdateUserGroup(string subscriptionId, UserGroupInput input)
        {
            Requires.Argument<string>("subscriptionId", subscriptionId).ValidSubscriptionId();

            await ClientFactory.SelbeLixClient.UpdateUserGroup(subscriptionId, input);

            return Json("Success");
        }

        [HttpPost]
        [ActionName("DeleteUserGroup")]
        public async Task<JsonResult> DeleteUserGroup(string subscriptionId, UserGroupInput input)
        {
            Requires.Argument<string>("subscriptionId", subscriptionId).ValidSubscriptionId();

            await ClientFactory.SelbeLixClient.DeleteUserGroup(subscriptionId, input);

            return Json("Success");
        }

        #endregion

        #region Resource Template Methods

        /// <summary>
        /// Returns the choices the template editor offers for one subscription.
        /// </summary>
        [HttpPost]
        public async Task<JsonResult> GetResourceTemplateCreateOptions(string subscriptionId)
        {
            Requires.Argument<string>("subscriptionId", subscriptionId).ValidSubscriptionId();

            var resourceTemplateCreateOptions =
                await ClientFactory.SelbeLixClient.GetResourceTemplateCreateOptions(subscriptionId);

            return Json(resourceTemplateCreateOptions);
        }

        /// <summary>
        /// Create and edit share this single action and input type; which one happens is left to
        /// the client call.
        /// </summary>
        [HttpPost]
        public async Task<JsonResult> CreateOrEditResourceTemplate(string subscriptionId, CreateResourceTemplateInput input)
        {
            Requires.Argument<string>("subscriptionId", subscriptionId).ValidSubscriptionId();

            await ClientFactory.SelbeLixClient.CreateOrEditResourceTemplate(subscriptionId, input);

            return Json("success");
        }

        [HttpPost]
        public async Task<JsonResult> GetResourceTemplateDeployOptions(string subscriptionId)
        {
            Requires.Argument<string>("subscriptionId", subscriptionId).ValidSubscriptionId();

            var resourceTemplateDeployOptions = await ClientFactory.SelbeLixClient.GetResourceTemplateDeployOptions(subscriptionId);

            return Json(resourceTemplateDeployOptions);
        }

        /// <summary>
        /// Validation runs before the remote call: first the subscription id, then a non-null input
        /// with a positive ResourceTemplateId and a non-empty ResourceGroupName.
        /// </summary>
        [HttpPost]
        public async Task<JsonResult> DeployResourceTemplate(string subscriptionId, DeployResourceTemplateInput input)
        {
            Requires.Argument<string>("subscriptionId", subscriptionId).ValidSubscriptionId();

            Validate(input);

            DeploymentInfoOut deploymentInfoOut = await ClientFactory.SelbeLixClient.DeployResourceTemplate(subscriptionId, input);
            return this.JsonDataSet(
                deploymentInfoOut,
                isComplete: true,
                partialErrors: null);
        }

        /// <summary>
        /// Queries all subscriptions in parallel instead of one after another, and each task
        /// appends to the shared lists under myLock. The merged list is not sorted, so its order
        /// follows the order in which the tasks complete.
        /// </summary>
        [HttpPost]
        [ActionName("GetResourceTemplates")]
        public async Task<JsonResult> GetResourceTemplates(ExpCallContext callContext)
        {
            var subscriptionIds = PartnerUtil.GetSubscriptionIdsForCurrentRequest();

            if (subscriptionIds == null || subscriptionIds.Length == 0)
            {
                throw new HttpException("Subscription Ids not found");
            }

            var allResourceTemplates = new List<ResourceTemplateInfo>();
            var partialErrors = new List<PartialDataError>();
            var myLock = new object();
            await Task.WhenAll(subscriptionIds.Select(id => this.GetResourceTemplatesAsync(id, allResourceTemplates, partialErrors, myLock)));
            allResourceTemplates = allResourceTemplates.ToList();
            return this.JsonDataSet(
                                    allResourceTemplates,
                                    isComplete: true,
                                    partialErrors: partialErrors);
        }

        /// <summary>
        /// Worker for one subscription. Both the success append and the error append take syncRoot,
        /// because other tasks write to the same List&lt;T&gt; instances at the same time. Unlike
        /// the sequential loops, a null result is not filtered out: AddRange(null) throws
        /// ArgumentNullException, which lands in the catch and is reported as a partial error.
        /// </summary>
        private async Task GetResourceTemplatesAsync(string subscriptionId,
                                                     List<ResourceTemplateInfo> allResourceTemplates,
                                                     List<PartialDataError> partialErrors,
                                                     object syncRoot)
        {
            try
            {
                var resourceTemplates = await ClientFactory.SelbeLixClient.GetResourceTemplates(subscriptionId);
                lock (syncRoot)
                {
                    allResourceTemplates.AddRange(resourceTemplates);
                }
            }
            catch (Exception exception)
            {
                lock (syncRoot)
                {
                    AddPartialError(subscriptionId, partialErrors, exception, "Resource Templates");
                }
            }
        }


        /// <summary>
        /// The reference identifies the template by id, and the body is only a fixed status string.
        /// </summary>
        [HttpPost]
        [ActionName("DeleteResourceTemplate")]
        public async Task<JsonResult> DeleteResourceTemplate(string subscriptionId, ResourceTemplateRef resourceTemplateRef)
        {
            await ClientFactory.SelbeLixClient.DeleteResourceTemplateAsync(subscriptionId, resourceTemplateRef);
            return this.Json("Sucesss");
        }


        /// <summary>
        /// No local checks; the clone input is passed on as received.
        /// </summary>
        [HttpPost]
        public async Task<JsonResult> CloneResourceTemplate(string subscriptionId, ResourceTemplateCloneInput resourceTemplateRef)
        {
            await ClientFactory.SelbeLixClient.CloneResourceTemplateAsync(subscriptionId, resourceTemplateRef);
            return this.Json("Sucesss");
        }


        /// <summary>
        /// Reads the uploaded file as template JSON text before the try, so a missing file throws
        /// instead of producing a body. Client errors are caught and returned as a serialized
        /// object, as in UploadAttachments: MessageToDisplay is empty on success or holds the
        /// error, and Message is 200 or 500.
        /// </summary>
        [HttpPost]
        public async Task<String> ImportResourceTemplate(string subscriptionId)
        {
            ResourceTemplateImportData resourceTemplateImportData = new ResourceTemplateImportData()
            {
                TemplateJson = ReadContentFromFileUpload()
            };

            string response = "";
            int statusCode = 200;
            try
            {
                await ClientFactory.SelbeLixClient.ImportResourceTemplateAsync(subscriptionId, resourceTemplateImportData);
            }
            catch (Exception exp)
            {
                response = exp.Message;
                statusCode = 500;
            }
            var statusReturnData = new
            {
                MessageToDisplay = response,
                Message = statusCode,
                Error = (string)null
            };

            var output = JavaScriptSerializerExtensions.CreateJavaScriptSerializer().Serialize(statusReturnData);
            return output;
        }

        /// <summary>
        /// GET download. The template JSON is written through a StreamWriter, which encodes it as
        /// UTF-8 without a byte-order mark, and the file is named from the id: resourceTemplateId
        /// 42 gives ResourceTemplate_42.json.
        /// </summary>
        [HttpGet]
        [OutputCache(Duration = 0)]
        [ActionName("ExportResourceTemplate")]
        public async Task<FileContentResult> ExportResourceTemplate(string subscriptionId,long resourceTemplateId)
        {
            var resourceTemplateExportData = await ClientFactory.SelbeLixClient
                                                                .ExportResourceTemplateAsync(subscriptionId,new ResourceTemplateRef() {ResourceTemplateId = resourceTemplateId});
            var fileName = String.Format("ResourceTemplate_{0}.json",resourceTemplateId);
            using (var outMemoryStream = new MemoryStream())
            {
                using (var sw = new StreamWriter(outMemoryStream))
                {
                    await sw.WriteAsync(resourceTemplateExportData.TemplateJson);
                    // The flush is needed before ToArray; without it, text still held in the
                    // writer's buffer would be missing from the file.
                    await sw.FlushAsync();
                    outMemoryStream.Position = 0;
                    // ToArray copies the whole buffer into a new array, so the bytes stay valid
                    // after both using blocks dispose the streams.
                    var fileContents = outMemoryStream.ToArray();
                    return File(fileContents, "application/txt", fileName);
                }
            }
        }

        /// <summary>
        /// Returns the first uploaded file's full text, or null when that slot is null. Unlike
        /// ReadStreamFromFileUpload, no size limit applies here. Disposing the StreamReader also
        /// closes the upload stream.
        /// </summary>
        private string ReadContentFromFileUpload()
        {
            if (Request.Files.Count > 0)
            {
                HttpPostedFileBase file = Request.Files[0];
                if (file == null)
                {
                    return null;
                }
                using (StreamReader sr = new StreamReader(file.InputStream))
                {
                    return sr.ReadToEnd();
                }
            }
            throw new Exception("No file found to upload");
        }

        /// <summary>
        /// Throws on the first rule that fails. A ResourceTemplateId of 0 or below is rejected, and
        /// so is a null or empty ResourceGroupName, while a name made only of spaces passes.
        /// </summary>
        private void Validate(DeployResourceTemplateInput input)
        {
            if (input == null)
            {
                throw new Exception("Argument null: DeployResourceTemplateInput");
            }

            if (input.ResourceTemplateId <= 0)
            {
                throw new Exception("Argument Invalid: DeployResourceTemplateInput.ResourceTemplateId: " + input.ResourceTemplateId);
            }

            if (string.IsNullOrEmpty(input.ResourceGroupName))
            {
                throw new Exception("Argument Invalid: DeployResourceTemplateInput.ResourceGroupName: Can not be null or empty");
            }
        }

        /// <summary>
        /// Returns the parameters the template needs for the given input, with no local validation.
        /// </summary>
        [HttpPost]
        [ActionName("GetResourceTemplateParams")]
        public async Task<JsonResult> GetResourceTemplateParams(string subscriptionId, ResourceTemplateParamsInput input)
        {
            var result = await ClientFactory.SelbeLixClient.GetResourceTemplateParams(subscriptionId, input);
            return Json(result);
        }

        #endregion

        #region Resource Group Methods

        /// <summary>
        /// Follows the same sequential pattern as GetUserGroups. The client returns
        /// ResourceGroupUserRoleInfo items, which are added through IEnumerable&lt;T&gt; covariance
        /// to the list typed as ResourceGroupInfo.
        /// </summary>
        [HttpPost]
        public async Task<JsonResult> ListVConnectResourceGroups(ExpCallContext callContext)
        {
            var subscriptionIds = PartnerUtil.GetSubscriptionIdsForCurrentRequest();

            if (subscriptionIds == null || subscriptionIds.Length == 0)
            {
                throw new HttpException("Subscription Ids not found");
            }

            var allResourceGroups = new List<ResourceGroupInfo>();
            var partialErrors = new List<PartialDataError>();

            try
            {
                foreach (string currentSubscriptionId in subscriptionIds)
                {
                    try
                    {
                        List<ResourceGroupUserRoleInfo> resourceGroups = await ClientFactory.SelbeLixClient.GetVConnectResourceGroups(currentSubscriptionId, HttpContext.User.Identity.Name);
                        if (resourceGroups != null)
                        {
                            allResourceGroups.AddRange(resourceGroups);
                        }
                    }
                    catch (Exception exception)
                    {
                        EventLogLogger.LogError(string.Format("Exception in retrieving resource groups for subscription: {0}.\nException:\n {1}", currentSubscriptionId, exception.ToString()));
                        AddPartialError(currentSubscriptionId, partialErrors, exception, "Resource Groups");
                    }
                }
            }
            catch (TaskCanceledException)
            {
            }

            return this.JsonDataSet(
                allResourceGroups,
                isComplete: true,
                partialErrors: partialErrors);
        }

        /// <summary>
        /// Create, update and delete all take the same CreateUpdateResourceGroupInput and answer
        /// Success once the client returns.
        /// </summary>
        [HttpPost]
        [ActionName("CreateResourceGroup")]
        public async Task<JsonResult> CreateResourceGroup(string subscriptionId, CreateUpdateResourceGroupInput input)
        {
            Requires.Argument<string>("subscriptionId", subscriptionId).ValidSubscriptionId();
            await ClientFactory.SelbeLixClient.CreateResourceGroup(subscriptionId, input);
            return Json("Success");
        }

        [HttpPost]
        [ActionName("UpdateResourceGroup")]
        public async Task<JsonResult> UpdateResourceGroup(string subscriptionId, CreateUpdateResourceGroupInput input)
        {
            Requires.Argument<string>("subscriptionId", subscriptionId).ValidSubscriptionId();
            await ClientFactory.SelbeLixClient.UpdateResourceGroup(subscriptionId, input);
            return Json("Success");
        }

        [HttpPost]
        [ActionName("DeleteResourceGroup")]
        public async Task<JsonResult> DeleteResourceGroup(string subscriptionId, CreateUpdateResourceGroupInput input)
        {
            Requires.Argument<string>("subscriptionId", subscriptionId).ValidSubscriptionId();
            await ClientFactory.SelbeLixClient.DeleteResourceGroup(subscriptionId, input);
            return Json("Success");
        }

        /// <summary>
        /// Lists the user role assignments of one resource group; the subscription id is not
        /// validated here.
        /// </summary>
        [HttpPost]
        [ActionName("GetResourceGroupRoleInfos")]
        public async Task<JsonResult> GetResourceGroupRoleInfos(string subscriptionId, long resourceGroupId)
        {
            List<UserIdentityResourceGroupRoleInfo> roles =
                await ClientFactory.SelbeLixClient.GetResourceGroupRoleInfos(subscriptionId, resourceGroupId);

            return Json(roles);
        }

        /// <summary>
        /// The role create, update and delete actions validate the subscription id, pass the whole
        /// ResourceGroupUserRoleInput to the client and answer Success.
        /// </summary>
        [HttpPost]
        [ActionName("CreateResourceGroupRole")]
        public async Task<JsonResult> CreateResourceGroupRole(string subscriptionId, ResourceGroupUserRoleInput input)
        {
            Requires.Argument<string>("subscriptionId", subscriptionId).ValidSubscriptionId();
            await ClientFactory.SelbeLixClient.CreateResourceGroupRole(subscriptionId, input);

            return Json("Success");
        }

        [HttpPost]
        [ActionName("UpdateResourceGroupRole")]
        public async Task<JsonResult> UpdateResourceGroupRole(string subscriptionId, ResourceGroupUserRoleInput input)
        {
            Requires.Argument<string>("subscriptionId", subscriptionId).ValidSubscriptionId();
            await ClientFactory.SelbeLixClient.UpdateResourceGroupRole(subscriptionId, input);

            return Json("Success");
        }

        [HttpPost]
        [ActionName("DeleteResourceGroupRole")]
        public async Task<JsonResult> DeleteResourceGroupRole(string subscriptionId, ResourceGroupUserRoleInput input)
        {
            Requires.Argument<string>("subscriptionId", subscriptionId).ValidSubscriptionId();
            await ClientFactory.SelbeLixClient.DeleteResourceGroupRole(subscriptionId, input);

            return Json("Success");
        }

        /// <summary>
        /// Returns the options needed to assign a role in a resource group.
        /// </summary>
        [HttpPost]
        [ActionName("GetCreateResourceGroupRoleOptions")]
        public async Task<JsonResult> GetCreateResourceGroupRoleOptions(string subscriptionId)
        {
            Requires.Argument<string>("subscriptionId", subscriptionId).ValidSubscriptionId();

            var createResourceGroupRoleOptions =
                await ClientFactory.SelbeLixClient.GetCreateResourceGroupRoleOptions(subscriptionId);

            return Json(createResourceGroupRoleOptions);
        }

        #endregion

        #region VConnect Virtual Network Methods

        /// <summary>
        /// A result with IsSuccess false becomes an HttpException carrying the client's message, so
        /// the portal sees an error. The Spf and Azure create actions below follow the same rule.
        /// </summary>
        [HttpPost]
        [ActionName("CreateVCenterVirtualNetwork")]
        public async Task<JsonResult> CreateVCenterVirtualNetwork(string subscriptionId, VCenterNetworkInput input)
        {
            Requires.Argument<string>("subscriptionId", subscriptionId).ValidSubscriptionId();

            var vmOperationOut = await ClientFactory.SelbeLixClient.CreateVCenterVirtualNetworkAsync(subscriptionId, input);
            if (vmOperationOut.IsSuccess)
            {
                return this.Json("Success");
            }
            else
            {
                throw new HttpException(vmOperationOut.Message);
            }
        }

        [HttpPost]
        [ActionName("CreateSpfVirtualNetwork")]
        public async Task<JsonResult> CreateSpfVirtualNetwork(string subscriptionId, SpfNetworkInput input)
        {
            Requires.Argument<string>("subscriptionId", subscriptionId).ValidSubscriptionId();

            var vmOperationOut = await ClientFactory.SelbeLixClient.CreateSpfVirtualNetworkAsync(subscriptionId, input);
            if (vmOperationOut.IsSuccess)
            {
                return this.Json("Success");
            }
            else
            {
                throw new HttpException(vmOperationOut.Message);
            }
        }

        [HttpPost]
        [ActionName("CreateAzureVirtualNetwork")]
        public async Task<JsonResult> CreateAzureVirtualNetwork(string subscriptionId, AzureNetworkInput input)
        {
            Requires.Argument<string>("subscriptionId", subscriptionId).ValidSubscriptionId();

            var vmOperationOut = await ClientFactory.SelbeLixClient.CreateAzureVirtualNetworkAsync(subscriptionId, input);
            if (vmOperationOut.IsSuccess)
            {
                return this.Json("Success");
            }
            else
            {
                throw new HttpException(vmOperationOut.Message);
            }
        }

        /// <summary>
        /// Merges the subscriptions in parallel like GetResourceTemplates, then sorts by
        /// NetworkName and Id, so the order is the same whichever subscription answered first.
        /// </summary>
        [HttpPost]
        public async Task<JsonResult> GetVirtualNetworks(ExpCallContext callContext)
        {
            var subscriptionIds = PartnerUtil.GetSubscriptionIdsForCurrentRequest();

            if (subscriptionIds == null || subscriptionIds.Length == 0)
            {
                throw new HttpException("Subscription Ids not found");
            }

            var allNetworks = new List<VirtualNetworkOut>();
            var partialErrors = new List<PartialDataError>();
            var myLock = new object();
            await Task.WhenAll(subscriptionIds.Select(id => this.GetVirtualNetworksAsync(id, allNetworks, partialErrors, myLock)));
            allNetworks = allNetworks.OrderBy(j => j.NetworkName).ThenBy(j => j.Id).ToList();
            return this.JsonDataSet(
                                    allNetworks,
                                    isComplete: true,
                                    partialErrors: partialErrors);
        }

        /// <summary>
        /// Worker for one subscription; it appends under syncRoot just as the other parallel
        /// workers do.
        /// </summary>
        private async Task GetVirtualNetworksAsync(string subscriptionId,
                                                   List<VirtualNetworkOut> allNetworks,
                                                   List<PartialDataError> partialErrors,
                                                   object syncRoot)
        {
            try
            {
                var networks = await ClientFactory.SelbeLixClient.GetVirtualNetworksAsync(subscriptionId);
                lock (syncRoot)
                {
                    allNetworks.AddRange(networks);
                }
            }
            catch (Exception exception)
            {
                lock (syncRoot)
                {
                    AddPartialError(subscriptionId, partialErrors, exception, "Virtual Networks");
                }
            }
        }


        /// <summary>
        /// Updates and deletes return Success without looking at any result, so a failure reaches
        /// the caller only as an exception from the client.
        /// </summary>
        [HttpPost]
        public async Task<JsonResult> UpdateVCenterVirtualNetwork(string subscriptionId, VCenterNetworkInput input)
        {
            Requires.Argument<string>("subscriptionId", subscriptionId).ValidSubscriptionId();

            await ClientFactory.SelbeLixClient.UpdateVCenterVirtualNetworkAsync(subscriptionId, input);
            return this.Json("Success");
        }

        [HttpPost]
        public async Task<JsonResult> UpdateSpfVirtualNetwork(string subscriptionId, SpfNetworkInput input)
        {
            Requires.Argument<string>("subscriptionId", subscriptionId).ValidSubscriptionId();

            await ClientFactory.SelbeLixClient.UpdateSpfVirtualNetworkAsync(subscriptionId, input);
            return this.Json("Success");
        }

        [HttpPost]
        public async Task<JsonResult> UpdateAzureVirtualNetwork(string subscriptionId, AzureNetworkInput input)
        {
            Requires.Argument<string>("subscriptionId", subscriptionId).ValidSubscriptionId();

            await ClientFactory.SelbeLixClient.UpdateAzureVirtualNetworkAsync(subscriptionId, input);
            return this.Json("Success");
        }

        [HttpPost]
        public async Task<JsonResult> DeleteVCenterVirtualNetwork(string subscriptionId, VCenterNetworkInput input)
        {
            Requires.Argument<string>("subscriptionId", subscriptionId).ValidSubscriptionId();

            await ClientFactory.SelbeLixClient.DeleteVCenterVirtualNetworkAsync(subscriptionId, input);
            return this.Json("Success");
        }

        [HttpPost]
        public async Task<JsonResult> DeleteSpfVirtualNetwork(string subscriptionId, SpfNetworkInput input)
        {
            Requires.Argument<string>("subscriptionId", subscriptionId).ValidSubscriptionId();

            await ClientFactory.SelbeLixClient.DeleteSpfVirtualNetworkAsync(subscriptionId, input);
            return this.Json("Success");
        }

        [HttpPost]
        public async Task<JsonResult> DeleteAzureVirtualNetwork(string subscriptionId, AzureNetworkInput input)
        {
            Requires.Argument<string>("subscriptionId", subscriptionId).ValidSubscriptionId();

            await ClientFactory.SelbeLixClient.DeleteAzureVirtualNetworkAsync(subscriptionId, input);
            return this.Json("Success");
        }

        /// <summary>
        /// Each of the three Get*VirtualNetwork actions returns one network's details for its own
        /// input type as plain JSON.
        /// </summary>
        [HttpPost]
        public async Task<JsonResult> GetVCenterVirtualNetwork(string subscriptionId, VCenterNetworkInput input)
        {
            Requires.Argument<string>("subscriptionId", subscriptionId).ValidSubscriptionId();

            var networkInfo = await ClientFactory.SelbeLixClient.GetVCenterVirtualNetworkAsync(subscriptionId, input);
            return this.Json(networkInfo);
        }

        [HttpPost]
        public async Task<JsonResult> GetSpfVirtualNetwork(string subscriptionId, SpfNetworkInput input)
        {
            Requires.Argument<string>("subscriptionId", subscriptionId).ValidSubscriptionId();

            var networkInfo = await ClientFactory.SelbeLixClient.GetSpfVirtualNetworkAsync(subscriptionId, input);
            return this.Json(networkInfo);
        }

        [HttpPost]
        public async Task<JsonResult> GetAzureVirtualNetwork(string subscriptionId, AzureNetworkInput input)
        {
            Requires.Argument<string>("subscriptionId", subscriptionId).ValidSubscriptionId();

            var networkInfo = await ClientFactory.SelbeLixClient.GetAzureVirtualNetworkAsync(subscriptionId, input);
            return this.Json(networkInfo);
        }
        #endregion

        #region VConnect Virtual Machine Methods

        /// <summary>
        /// Returns the connections available to a subscription as plain JSON.
        /// </summary>
        [HttpPost]
        public async Task<JsonResult> GetSubscriptionConnections(string subscriptionId)
        {
            Requires.Argument<string>("subscriptionId", subscriptionId).ValidSubscriptionId();

            var subscriptionConnections =
                await ClientFactory.SelbeLixClient.GetSubscriptionConnections(subscriptionId);
            return Json(subscriptionConnections);
        }

        /// <summary>
        /// The options are fetched for one subscription connection.
        /// </summary>
        [HttpPost]
        public async Task<JsonResult> GetCreateVMOptions(string subscriptionId, int subscriptionConnectionId)
        {
            Requires.Argument<string>("subscriptionId", subscriptionId).ValidSubscriptionId();

            var createVMOptions =
                await ClientFactory.SelbeLixClient.GetCreateVMOptions(subscriptionId, subscriptionConnectionId);
            return Json(createVMOptions);
        }

        [HttpPost]
        public async Task<JsonResult> GetUpdateVMOptions(string subscriptionId, int vmConfigId)
        {
            Requires.Argument<string>("subscriptionId", subscriptionId).ValidSubscriptionId();

            var updateVMOptions =
                await ClientFactory.SelbeLixClient.GetUpdateVMOptions(subscriptionId, vmConfigId);
            return Json(updateVMOptions);
        }

        /// <summary>
        /// Before the client call, the input is checked for null, a positive ConnectionId and a
        /// ConnectionType other than Unknown. The created VMConfigOut is returned as a data set.
        /// </summary>
        [HttpPost]
        public async Task<JsonResult> CreateVirtualMachine(string subscriptionId, CreateVMConfigInput input)
        {
            Requires.Argument<string>("subscriptionId", subscriptionId).ValidSubscriptionId();
            Validate(input);
            VMConfigOut vmConfigOut = await ClientFactory.SelbeLixClient.CreateVirtualMachineAsync(subscriptionId, input);
            return this.JsonDataSet(
                vmConfigOut,
                isComplete: true,
                partialErrors: null);
        }

        /// <summary>
        /// Update does not run the connection checks that create performs.
        /// </summary>
        [HttpPost]
        public async Task<JsonResult> UpdateVirtualMachine(string subscriptionId, UpdateVMConfigInput input)
        {
            Requires.Argument<string>("subscriptionId", subscriptionId).ValidSubscriptionId();
            VMConfigOut vmConfigOut = await ClientFactory.SelbeLixClient.UpdateVMConfigAsync(subscriptionId, input);
            return this.JsonDataSet(
                vmConfigOut,
                isComplete: true,
                partialErrors: null);
        }

        /// <summary>
        /// A zero or negative id throws before the client is called.
        /// </summary>
        [HttpPost]
        public async Task<JsonResult> DeleteVirtualMachine(string subscriptionId, int vmConfigId)
        {
            Requires.Argument<string>("subscriptionId", subscriptionId).ValidSubscriptionId();

            if (vmConfigId <= 0)
            {
                throw new Exception("Argument null: vmConfigId");
            }

            await ClientFactory.SelbeLixClient.TenantDeleteVirtualMachineAsync(subscriptionId, vmConfigId);

            return this.Json("Success");
        }

        /// <summary>
        /// Merges the subscriptions in parallel and sorts by VMName, then VMId; the shared lock
        /// object is named key here.
        /// </summary>
        [HttpPost]
        public async Task<JsonResult> VirtualMachines(ExpCallContext callContext)
        {
            var subscriptionIds = PartnerUtil.GetSubscriptionIdsForCurrentRequest();

            if (subscriptionIds == null || subscriptionIds.Length == 0)
            {
                throw new HttpException("Subscription Ids not found");
            }

            var allVMs = new List<VMInfoOut>();
            var partialErrors = new List<PartialDataError>();

            var key = new object();
            await Task.WhenAll(subscriptionIds.Select(id => this.GetVirtualMachinesAsync(id, allVMs, partialErrors,key)));
            
            allVMs = allVMs.OrderBy(j => j.VMName).ThenBy(j => j.VMId).ToList();

            return this.JsonDataSet(
                                    allVMs,
                                    isComplete: true,
                                    partialErrors: partialErrors);
        }

        /// <summary>
        /// Each subscription is queried with the signed-in user's name, and both success and
        /// failure append under key.
        /// </summary>
        private async Task GetVirtualMachinesAsync(string subscriptionId,
                                                   List<VMInfoOut> allVMs,
                                                   List<PartialDataError> partialErrors,
                                                   object key)
        {
            try
            {
                var vms = await ClientFactory.SelbeLixClient.GetVirtualMachinesAsync(subscriptionId, HttpContext.User.Identity.Name);
                lock (key)
                {
                    allVMs.AddRange(vms);
                }
            }
            catch (Exception exception)
            {
                lock (key)
                {
                    AddPartialError(subscriptionId, partialErrors, exception, "Virtual Machines");
                }
            }
        }

        /// <summary>
        /// input.SubscriptionId is validated along with the route's subscriptionId, but only input
        /// is sent to the client. The answer is JSON true when the name is valid and the message
        /// string otherwise.
        /// </summary>
        [HttpPost]
        public async Task<JsonResult> ValidateVMName(string subscriptionId, ValidateVMNameInput input)
        {
            Requires.Argument<string>("subscriptionId", subscriptionId).ValidSubscriptionId();
            Requires.Argument<ValidateVMNameInput>("input", input).NotNull();
            Requires.Argument<string>("input.SubscriptionId", input.SubscriptionId).ValidSubscriptionId();

            VMNameValidationOut validationOut = await ClientFactory.SelbeLixClient.ValidateVMName(input);
            if (validationOut.IsValid)
            {
                return this.Json(true);
            }
            else
            {
                // Example: a message of Name is in use with AlternateVmNamesCsv vm02,vm03 becomes
                // Name is in use. Suggested names: 'vm02,vm03'. With no alternates, the message is
                // returned unchanged.
                var message = validationOut.Message;
                if(!string.IsNullOrEmpty(validationOut.AlternateVmNamesCsv))
                {
                    message += ". Suggested names: '" + validationOut.AlternateVmNamesCsv + "'";
                }
                return this.Json(message);
            }
        }


        /// <summary>
        /// Returns a bare Task, so the caller gets an empty response body on success.
        /// </summary>
        [HttpPost]
        [ActionName("UpdateTenantDeploymentParams")]
        public async Task UpdateTenantDeploymentParams(string subscriptionId, VMConfigTenantParamsInput input)
        {
            Requires.Argument<string>("subscriptionId", subscriptionId).ValidSubscriptionId();
            await ClientFactory.SelbeLixClient.UpdateTenantDeploymentParams(subscriptionId, input);
        }
        #endregion

        #region Snapshot Methods

        /// <summary>
        /// Snapshot creation reports failure through IsSuccess, like the network creates: false
        /// becomes an HttpException with the client's message.
        /// </summary>
        [HttpPost]
        [ActionName("CreateVMSnapshot")]
        public async Task<JsonResult> CreateVMSnapshot(string subscriptionId, SnapshotInput input)
        {
            Requires.Argument<string>("subscriptionId", subscriptionId).ValidSubscriptionId();

            var vmOperationOut = await ClientFactory.SelbeLixClient.TenantCreateVMSnapshotAsync(
                subscriptionId, input);
            if (vmOperationOut.IsSuccess)
            {
                return this.Json("Success");
            }
            else
            {
                throw new HttpException(vmOperationOut.Message);
            }
        }

        [HttpPost]
        public async Task<JsonResult> GetVMSnapshots(string subscriptionId, int vmConfigDataId)
        {
            Requires.Argument<string>("subscriptionId", subscriptionId).ValidSubscriptionId();

            var snapshots = await ClientFactory.SelbeLixClient.GetVMSnapshotsAsync(subscriptionId,vmConfigDataId);

            return this.JsonDataSet(
                                    snapshots,
                                    isComplete: true,
                                    partialErrors: null);
        }

        /// <summary>
        /// The snapshot is named by id and name taken from the request, and the client's
        /// long-running job info is returned unchanged.
        /// </summary>
        [HttpPost]
        public async Task<JsonResult> RevertVMToSnapshot(string subscriptionId, int vmConfigDataId, int snapshotId, string snapshotName)
        {
            Requires.Argument<string>("subscriptionId", subscriptionId).ValidSubscriptionId();

            var longRunningJobInfo = await ClientFactory.SelbeLixClient.RevertVMToSnapshotAsync(subscriptionId,
                                                                                new SnapshotInput()
                                                                                    {
                                                                                        VMConfigDataId = vmConfigDataId,
                                                                                        SnapshotId = snapshotId,
                                                                                        SnapshotName = snapshotName
                                                                                    });
            return this.Json(longRunningJobInfo);
        }

        [HttpPost]
        public async Task<JsonResult> RemoveVMSnapshot(string subscriptionId, int vmConfigDataId, int snapshotId, string snapshotName)
        {
            Requires.Argument<string>("subscriptionId", subscriptionId).ValidSubscriptionId();

            var longRunningJobInfo = await ClientFactory.SelbeLixClient.RemoveVMSnapshotAsync(subscriptionId,
                                                                                new SnapshotInput()
                                                                                {
                                                                                    VMConfigDataId = vmConfigDataId,
                                                                                    SnapshotId = snapshotId,
                                                                                    SnapshotName = snapshotName
                                                                                });
            return this.Json(longRunningJobInfo);
        }

        /// <summary>
        /// vmConfigDataId is sent as the VMConfigId of a VMOperationInput, together with the route
        /// subscription id, and not inside a SnapshotInput.
        /// </summary>
        [HttpPost]
        public async Task<JsonResult> RemoveAllVMSnapshots(string subscriptionId, int vmConfigDataId)
        {
            Requires.Argument<string>("subscriptionId", subscriptionId).ValidSubscriptionId();

            var longRunningJobInfo = await ClientFactory.SelbeLixClient.RemoveAllVMSnapshotsAsync(subscriptionId,
                                                                                new VMOperationInput()
                                                                                {
                                                                                    SubscriptionId = subscriptionId,
                                                                                    VMConfigId = vmConfigDataId
                                                                                });
            return this.Json(longRunningJobInfo);
        }

        #endregion

        #region Enabled Features

        /// <summary>
        /// Returns one subscription's feature list as a data set. GetEnabledFeatures below calls
        /// this method directly.
        /// </summary>
        [HttpPost]
        public async Task<JsonResult> GetEnabledFeatures2(string subscriptionId)
        {
            var productFeatures = await ClientFactory.SelbeLixClient.GetEnabledFeatures(subscriptionId);

            return this.JsonDataSet(
                                    productFeatures,
                                    isComplete: true,
                                    partialErrors: null);
        }

        /// <summary>
        /// Reads the features of the request's first subscription only. On success the reply is
        /// whatever GetEnabledFeatures2 returns; on failure it is an empty ProductFeatures with one
        /// partial error.
        /// </summary>
        [HttpPost]
        public async Task<JsonResult> GetEnabledFeatures(ExpCallContext callContext)
        {
            //Get subscription for currect user context
            var subscriptionIds = PartnerUtil.GetSubscriptionIdsForCurrentRequest();

            if (subscriptionIds == null || subscriptionIds.Length == 0)
            {
                throw new HttpException("Subscription Ids not found");
            }

            // Only index 0 is used, and any other subscriptions of the request are ignored.
            var subscriptionId = subscriptionIds[0];
            var productFeatures = new ProductFeatures();
            var partialErrors = new List<PartialDataError>();

            try
            {
                return await GetEnabledFeatures2(subscriptionId);
            }
            catch (Exception ex)
            {
                AddPartialError(subscriptionId, partialErrors, ex, "Enabled Features");
            }

            return this.JsonDataSet(productFeatures,
                                     isComplete: true,
                                    partialErrors: partialErrors);
        }

        /// <summary>
        /// Builds the text Failed to load {data} for subscription: {id}. {message}. For example,
        /// Virtual Machines, sub1 and Timed out give Failed to load Virtual Machines for
        /// subscription: sub1. Timed out. The method takes no lock of its own, so parallel callers
        /// hold their shared lock around it.
        /// </summary>
        private static void AddPartialError(string subscriptionId,
                                            List<PartialDataError> partialErrors,
                                            Exception ex,
                                            string data)
        {
            string exceptionMessage = ex.Message;

            string partialErrorMessage = string.Format(
                "Failed to load {0} for subscription: {1}. {2}",
                data,
                subscriptionId,
                exceptionMessage);

            partialErrors.Add(new PartialDataError(partialErrorMessage, ex));
        }

        #endregion

        #region Common methods

        /// <summary>
        /// Overload of Validate used for VM creation; a null input throws before the connection
        /// fields are read.
        /// </summary>
        private void Validate(CreateVMConfigInput input)
        {
            if (input == null)
            {
                throw new Exception("Argument null: CreateVMConfigInput");
            }

            VerifyConnectionParams(input.ConnectionId, input.ConnectionType);
        }

        /// <summary>
        /// ConnectionId must be positive and ConnectionType must not be ConnectionTypeEnum.Unknown;
        /// the first rule that fails throws.
        /// </summary>
        private static void VerifyConnectionParams(int connectionId, ConnectionTypeEnum connectionType)
        {
            if (connectionId <= 0)
            {
                throw new Exception("Argument Invalid: CreateVMConfigInput.ConnectionId: " + connectionId);
            }

            if(connectionType == ConnectionTypeEnum.Unknown)
            {
                throw new Exception("Argument Invalid: CreateVMConfigInput.ConnectionType: Can not be 0 or Host");
            }
        }

        /// <summary>
        /// Both the subscription id and a non-empty jobId are required, and the job status comes
        /// back as a data set.
        /// </summary>
        [HttpPost]
        public async Task<JsonResult> GetLongJobStatus(string subscriptionId, string jobId)
        {
            Requires.Argument<string>("subscriptionId", subscriptionId).ValidSubscriptionId();
            Requires.Argument<string>("jobId", jobId).NotNullOrEmpty();

            var jobStatusOut = await ClientFactory.SelbeLixClient.GetLongJobStatusAsync(subscriptionId, jobId);

            return this.JsonDataSet(
                                    jobStatusOut,
                                    isComplete: true,
                                    partialErrors: null);
        }

        /// <summary>
        /// The client already returns JSON text, so Content sends it unchanged as application/json;
        /// Json(response) would instead serialize it as one quoted string.
        /// </summary>
        [HttpPost]
        public async Task<ContentResult> GetSampleWizardDetails(string subscriptionId)
        {
            Requires.Argument<string>("subscriptionId", subscriptionId).ValidSubscriptionId();

            string response = await ClientFactory.SelbeLixClient.GetSampleWizardDetailsAsync(subscriptionId);
            var statusReturnData = response;
            return Content(statusReturnData, "application/json");
        }

        /// <summary>
        /// No local validation; the custom property definitions come back as plain JSON.
        /// </summary>
        [HttpPost]
        public async Task<JsonResult> GetVMCustomProperties(string subscriptionId)
        {
            var availableVMCustomProperties = await ClientFactory.SelbeLixClient.GetVMCustomPropertiesAsync(subscriptionId);
            return Json(availableVMCustomProperties);
        }

        /// <summary>
        /// The subscription id is validated, then the client returns the networks of the given
        /// connection.
        /// </summary>
        [HttpPost]
        public async Task<JsonResult> GetConnectionNetworks(string subscriptionId, int connectionId)
        {
            Requires.Argument<string>("subscriptionId", subscriptionId).ValidSubscriptionId();
            Requires.Argument<int>("connectionId", connectionId).NotNull();

            var connectionNetworks = await ClientFactory.SelbeLixClient.GetConnectionNetworksAsync(subscriptionId, connectionId);
            return Json(connectionNetworks);
        }

        /// <summary>
        /// Works like GetConnectionNetworks but also passes connectionType to the client.
        /// </summary>
        [HttpPost]
        public async Task<JsonResult> GetConnectionDVSwitches(string subscriptionId, int connectionId, ConnectionTypeEnum connectionType)
        {
            Requires.Argument<string>("subscriptionId", subscriptionId).ValidSubscriptionId();
            Requires.Argument<int>("connectionId", connectionId).NotNull();

            var connectionDVSwitches = await ClientFactory.SelbeLixClient.GetConnectionDVSwitchesAsync(subscriptionId, connectionId, connectionType);
            return Json(connectionDVSwitches);
        }

        #endregion

        #region VMM Methods

        /// <summary>
        /// Routed as SpfVmCloudConnectionNetworks, so the URL differs from the method name.
        /// </summary>
        [HttpPost]
        [ActionName("SpfVmCloudConnectionNetworks")]
        public async Task<JsonResult> GetSpfVmCloudConnectionNetworks(string subscriptionId, int connectionId)
        {
            var spfVmCloudNetworkSubnets = await ClientFactory.SelbeLixClient.GetSpfVmCloudConnectionNetworksAsync(subscriptionId, connectionId);
            return Json(spfVmCloudNetworkSubnets);
        }

        /// <summary>
        /// Routed as SpfVmCloudNetworkSubnets, without the Async suffix the method name carries.
        /// </summary>
        [HttpPost]
        [ActionName("SpfVmCloudNetworkSubnets")]
        public async Task<JsonResult> SpfVmCloudNetworkSubnetsAsync(string subscriptionId, SpfSubnetRequestIn input)
        {
            var spfVmCloudNetworkSubnets =
                await ClientFactory.SelbeLixClient.SpfVmCloudNetworkSubnetsAsync(subscriptionId, input);
            return Json(spfVmCloudNetworkSubnets);
        }
        #endregion

        #region Illusive related Action methodss

        /// <summary>
        /// Runs a parameter's data-source script through the client and returns its output as JSON,
        /// with no local validation.
        /// </summary>
        [HttpPost]
        public async Task<JsonResult> InvokeParameterDataSourceScript(string subscriptionId, ParameterScriptInput input)
        {
            var parameterRemoteSourceOut = await ClientFactory.SelbeLixClient.InvokeParameterDataSourceScriptAsync(subscriptionId, input);
            return Json(parameterRemoteSourceOut);
        }

        /// <summary>
        /// Runs a parameter's validation script through the client and returns the result as JSON,
        /// with no local validation.
        /// </summary>
        [HttpPost]
        public async Task<JsonResult> InvokeParameterValidationScript(string subscriptionId, ParameterScriptInput input)
        {
            var parameterValidationOut = await ClientFactory.SelbeLixClient.InvokeParameterValidationScriptAsync(subscriptionId, input);
            return Json(parameterValidationOut);
        }
        #endregion

        #region Operation Methods

        /// <summary>
        /// GET route VMDownloadRDP. Every argument comes from the query string and is copied into
        /// DownloadRDPInput. The RDP text is encoded as ASCII, so any non-ASCII character becomes a
        /// question mark. The file is named after the VM, so VMName web01 gives web01.rdp. A null
        /// reply throws an HttpException.
        /// </summary>
        [HttpGet]
        [OutputCache(Duration = 0)]
        [ActionName("VMDownloadRDP")]
        public async Task<FileContentResult> DownloadRDP(string subscriptionId, string hostServerUrl, string vMName, string hostName, string operation, int vmConfigId, string selectedIpAddress)
        {
            var downloadRDPInput = new DownloadRDPInput()
            {
                SubscriptionId = subscriptionId,
                HostServerUrl = hostServerUrl,
                VMName = vMName,
                HostName = hostName,
                Operation = operation,
                VMConfigId = vmConfigId,
                SelectedIpAddress = selectedIpAddress
            };

            var vmRDP = await ClientFactory.SelbeLixClient.TenantDownloadRDP(subscriptionId,downloadRDPInput);

            if (vmRDP != null)
            {
                return File(Encoding.ASCII.GetBytes(vmRDP), "application/binary", downloadRDPInput.VMName + ".rdp");
            }
                                             
            throw new HttpException("Not able to retreive RDP");
        }

        /// <summary>
        /// Route VMDownloadConsoleConnect. The download works like DownloadRDP but is built from a
        /// VMOperationInput with no selected IP address, and it is also saved with an .rdp
        /// extension.
        /// </summary>
        [HttpGet]
        [OutputCache(Duration = 0)]
        [ActionName("VMDownloadConsoleConnect")]
        public async Task<FileContentResult> DownloadConsoleConnect(string subscriptionId, string hostServerUrl, string vMName, string hostName, string operation, int vmConfigId)
        {
            var vmOperationInput = new VMOperationInput() { SubscriptionId = subscriptionId,
                                                            HostServerUrl = hostServerUrl,
                                                            VMName = vMName,
                                                            HostName = hostName,
                                                            Operation = operation, 
                                                            VMConfigId = vmConfigId };

            var vmRDP = await ClientFactory.SelbeLixClient.TenantDownloadConsoleConnect(subscriptionId, 
                                                                                           vmOperationInput);

            if (vmRDP != null)
            {
                return File(Encoding.ASCII.GetBytes(vmRDP), "application/binary", vmOperationInput.VMName + ".rdp");
            }

            throw new HttpException("Not able to retreive RDP");
        }

        /// <summary>
        /// The input is validated, then the client's password reply is returned as plain JSON.
        /// </summary>
        [HttpPost]
        [ActionName("GetAwsWindowsVMPassword")]
        public async Task<JsonResult> GetAwsWindowsVMPassword(string subscriptionId, AwsVMOperationInput input)
        {
            ValidateAwsVMOperationInput(subscriptionId,input);

            var password = await ClientFactory.SelbeLixClient.GetAwsWindowsVMPassword(subscriptionId, input);

            return Json(password);
        }

        /// <summary>
        /// Builds the input from query values, validates it, and returns the key pair text as ASCII
        /// bytes named after vmName, so vm1 gives vm1.pem. A null reply throws an HttpException.
        /// </summary>
        [HttpGet]
        [OutputCache(Duration = 0)]
        [ActionName("DownloadAwsKeyPair")]
        public async Task<FileContentResult> DownloadAwsKeyPair(string subscriptionId,int vmConfigId, string vmName, int connectionId)
        {
            var input = new AwsVMOperationInput()
            {
                VMConfigId = vmConfigId,
                ConnectionId = connectionId
            };

            ValidateAwsVMOperationInput(subscriptionId,input);

            var keyPair = await ClientFactory.SelbeLixClient.TenantDownloadAwsKeyPair(subscriptionId,input);

            if (keyPair != null)
            {
                return File(Encoding.ASCII.GetBytes(keyPair), "application/binary", vmName + ".pem");
            }

            throw new HttpException("Not able to retreive KeyPair");
        }

        /// <summary>
        /// Shared by the password and key-pair actions. It checks the subscription id first, then
        /// that input is not null, before any of its fields are read.
        /// </summary>
        private static void ValidateAwsVMOperationInput(string subscriptionId, AwsVMOperationInput input)
        {
            Requires.Argument<string>("subscriptionId", subscriptionId).ValidSubscriptionId();
            Requires.Argument<AwsVMOperationInput>("input", input).NotNull();
            Requires.Argument<int>("input.VMConfigId", input.VMConfigId).NotNull();
            Requires.Argument<int>("input.ConnectionId", input.ConnectionId).NotNull();
        }

        /// <summary>
        /// Route ScreenShot. The width and height go to the client with the VM and host
        /// identifiers, and the PNG bytes are returned as VMName.png.
        /// </summary>
        [HttpGet]
        [OutputCache(Duration = 0)]
        [ActionName("ScreenShot")]
        public async Task<FileResult> GetScreenShot(string subscriptionId, int vmConfigDataId, string hostServerUrl, string vMName, int width, int height)
        {
            ScreenshotInput vmOperationInput = new ScreenshotInput() { HostServer = hostServerUrl, VMConfigId = vmConfigDataId, VMName = vMName, Width = width, Height = height };

            byte[] screenShot = await ClientFactory.SelbeLixClient.TenantGetScreenShot(subscriptionId, vmOperationInput);

            // These headers tell browsers and proxies not to store or reuse the image, so every
            // request fetches a new screenshot; the expiry is set to the current UTC time.
            Response.Cache.SetCacheability(HttpCacheability.NoCache);
            Response.Cache.SetMaxAge(new TimeSpan(0, 0, 1));
            Response.Cache.SetNoStore();
            Response.Cache.SetExpires(DateTime.UtcNow);

            return File(screenShot, "image/png", vmOperationInput.VMName + ".png");
        }

        /// <summary>
        /// Power action: IsSuccess false becomes an HttpException with the client's message.
        /// Neither the subscription nor the input is validated locally.
        /// </summary>
        [HttpPost]
        [ActionName("VMPowerOperation")]
        public async Task<JsonResult> VMPowerOperation(string subscriptionId, VMOperationInput vmOperationInput)
        {
            VMOperationResultOut vmOperationOut = await ClientFactory.SelbeLixClient.TenantVMPowerOperationAsync(subscriptionId,vmOperationInput);
            if (vmOperationOut.IsSuccess)
            {
                return Json("Success");
            }
            else
            {
                throw new HttpException(vmOperationOut.Message);
            }
        }

        /// <summary>
        /// Returns the credentials the client reports for the VM as a data set, with no local
        /// validation.
        /// </summary>
        [HttpPost]
        [ActionName("GetVMCreds")]
        public async Task<JsonResult> GetVMCreds(string subscriptionId,VMOperationInput vmOperationInput)
        {
            VMCredentialsOut vmCredentialsOut = await ClientFactory.SelbeLixClient.TenantGetVMCredsAsync(subscriptionId,vmOperationInput);

            return this.JsonDataSet(
                                    vmCredentialsOut,
                                    isComplete: true,
                                    partialErrors: null);
        }

        /// <summary>
        /// A zero or negative id throws before the client resets the VM state.
        /// </summary>
        [HttpPost]
        public async Task<JsonResult> ResetVirtualMachineState(string subscriptionId, int vmConfigId)
        {
            Requires.Argument<string>("subscriptionId", subscriptionId).ValidSubscriptionId();

            if (vmConfigId <= 0)
            {
                throw new Exception("Argument null: vmConfigId");
            }

            await ClientFactory.SelbeLixClient.TenantResetVirtualMachineStateAsync(subscriptionId, vmConfigId);

            return Json("Success");
        }

        /// <summary>
        /// Returns the parameter definitions for commandId as plain JSON.
        /// </summary>
        [HttpPost]
        [ActionName("GetVMCustomCommandParameters")]
        public async Task<JsonResult> GetVMCustomCommandParameters(string subscriptionId, int commandId)
        {
            var commandParamDef = await ClientFactory.SelbeLixClient.GetVMCustomCommandParameters(subscriptionId, commandId);

            return Json(commandParamDef);
        }

        /// <summary>
        /// Passes the custom command input to the client and returns its result as plain JSON, with
        /// no local validation.
        /// </summary>
        [HttpPost]
        [ActionName("ExecuteVMCustomCommand")]
        public async Task<JsonResult> ExecuteVMCustomCommand(string subscriptionId,VMCustomCommandInput input)
        {
            var commandResult = await ClientFactory.SelbeLixClient.ExecuteVMCustomCommand(subscriptionId, input);

            return Json(commandResult);
        }

        /// <summary>
        /// Passes the disk operation input to the VCenterVMDiskOperation client call and returns
        /// the operation result as plain JSON.
        /// </summary>
        [HttpPost]
        [ActionName("VMDiskOperation")]
        public async Task<JsonResult> VMDiskOperation(string subscriptionId, VCenterVMDiskOperationInput input)
        {
            var operationResult = await ClientFactory.SelbeLixClient.VCenterVMDiskOperation(subscriptionId, input);

            return Json(operationResult);
        }
        #endregion
    }
}
