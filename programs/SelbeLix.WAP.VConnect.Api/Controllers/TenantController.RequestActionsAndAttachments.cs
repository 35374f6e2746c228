/*
 * Handles tenant actions on deployment requests and on the files attached to their request forms:
 * approve, deny, edit, close, retry a failed child deployment, and upload attachments. Each action
 * opens its own data context, loads the request or form it targets, changes it and saves. Approve,
 * deny and edit first check that the caller has contributor access to the request's resource
 * group. Call-log subscription and method properties are set at the start of most actions, and a
 * status message is written on success or on failure. Edit and upload also write request-form
 * fields through the request management context and, when workflows are enabled, email the
 * approvers.
 */
using SelbeLix.Api;
using SelbeLix.Operations.Common;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.Api.License;
using SelbeLix.WAP.VConnect.Api.Service;
using SelbeLix.WAP.VConnect.Common;
using SelbeLix.WAP.VConnect.Common.Operations;
using SelbeLix.WAP.VConnect.Common.Permissions;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.Deployments;
using SelbeLix.WAP.VConnect.DataContracts.ResourceTemplates;
using SelbeLix.WAP.VConnect.Persistence.Sql;
using SelbeLix.WAP.VConnect.ScriptExtensions;
using Microsoft.Azure.Management.Storage.Models;
using Microsoft.WindowsAzure.Storage;
using Newtonsoft.Json;
using System;
using System.Activities;
using System.Collections.Generic;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using ParamVal = SelbeLix.WAP.Common.ParamVal;
using System.Web.Http;
using System.Web.WebSockets;
using Constants = SelbeLix.WAP.Common.VConnect.Constants;
using PermissionManager = SelbeLix.WAP.VConnect.Common.Permissions.PermissionManager;
using WebAPI.OutputCache;
using SelbeLix.Operations.Persistence.Sql;
using SelbeLix.WAP.VConnect.DataContracts.Roles;
using Trisul.Workflows.Contracts.Models.RequestForm;
using System.Xml.Serialization;
using Trisul.Workflows.Contracts.Models.RequestManagement;
using System.Web.Http.Results;
using System.Security.Policy;
using Trisul.Workflows.RequestManagement.Data.Submission;
using Trisul.Workflows.RequestManagementService;
using Trisul.Workflows.Contracts.Models.RequestManagement.Notifications;
using Trisul.Workflows.Contracts.Models.RequestManagement.Notifications.Default;


namespace SelbeLix.WAP.VConnect.Api.Controllers
{
    public sealed partial class TenantController : AdminTenantCommonController
    {
        /// <summary>
        /// Marks a request Approved after checking that it exists and that the caller has access.
        /// When the request is flagged for auto-deploy on approval, it also starts the deployment
        /// under the approver's user id.
        /// </summary>
        [HttpPost]
        [InvalidateCacheOutput("GetDeploymentRequests")]
        [CallLog]
        [ActionName("ApproveDeploymentRequest")]
        public void ApproveDeploymentRequest(string subscriptionId, [FromBody] long deploymentRequestId)
        {
            // If the database setting does not validate, the action returns before any call-log
            // property is set, so nothing is changed or recorded.
            if (!RepositoryFactory.ValidateDbSetting())
            {
                return;
            }

            // This runs before the try, so the failure messages written below are recorded against
            // this subscription and method.
            UpdateCallLogSubscriptionAndMethodProperties(subscriptionId, Properties.Settings.Default.LogMethod_ApproveDeploymentRequest);
            try
            {
                using (var vconnectContext = GetDataContext())
                {
                    var connectedUser = SelbeLixApi.GetCurrentUserInfo(HttpContext.Current);
                    // SingleOrDefault returns null when no row has the id. It throws when more
                    // than one row matches, and the catch below logs that case and rethrows it
                    // like any other error.
                    var deploymentReqData = vconnectContext.DeploymentRequests.SingleOrDefault(s => s.Id == deploymentRequestId);
                    if (deploymentReqData == null)
                    {
                        var err = string.Format("DeploymentRequest ({0}) not found", deploymentRequestId);
                        UpdateCallLogMessageStatus(err);
                        throw new ApplicationException(err);
                    }
                    UpdateCallLogResourceStatus(deploymentReqData.Name);
                    // The entities the connected user may act on are computed once here. Only the
                    // request's own resource group decides whether the change is allowed.
                    var resourceGroupLocator = PermissionManager.GetPermittedEntities(vconnectContext, connectedUser);
                    if (!(resourceGroupLocator.HasResourceGroupContributorAccess(deploymentReqData.ResourceGroupId)))
                    {
                        var err = string.Format("User does is not a contributor or owner.", deploymentRequestId);
                        UpdateCallLogMessageStatus(err);
                        throw new ApplicationException(err);
                    }

                    deploymentReqData.Status = DeploymentRequestStatus.Approved;
                    // The status is committed before any deployment starts. If
                    // DeployApprovedDeploymentRequest then throws, the request stays Approved, and
                    // the error reaches the catch below.
                    vconnectContext.SaveChanges();
                    if (deploymentReqData.IsAutoDeployOnApproval) 
                    {
                        DeployDeploymentRequestInput request_obj = new DeployDeploymentRequestInput
                        {
                            DeploymentRequestId = deploymentRequestId
                        };
                        // Only the request id is passed on. The base method loads the rest, and
                        // the approver's UserId is used as the deploying user.
                        base.DeployApprovedDeploymentRequest(subscriptionId, request_obj, connectedUser.UserId);
                    }
                }
                // This point is reached only when no step above threw, so the success status and
                // the event-log entry mark a completed approval.
                UpdateCallLogMessageStatus(Properties.Settings.Default.General_Success);
                EventLogLogger.LogInfo(Properties.Resource.ApproveDeploymentMessage);
            }
            catch (Exception ex)
            {
                // The failure text is recorded on the call log, and the exception is rethrown so
                // the HTTP caller still gets the error.
                UpdateCallLogMessageStatus(string.Format(Properties.Resource.ApproveDeploymentError, ex.Message));
                throw;
            }
        }

        /// <summary>
        /// Follows the same steps as ApproveDeploymentRequest: database check, lookup, access
        /// check. It then only sets the status to Denied, and no deployment is started.
        /// </summary>
        [CallLog]
        [ActionName("DenyDeploymentRequest")]
        [InvalidateCacheOutput("GetDeploymentRequests")]
        [HttpPost]
        public void DenyDeploymentRequest(string subscriptionId, [FromBody] long deploymentRequestId)
        {
            if (!RepositoryFactory.ValidateDbSetting())
            {
                return;
            }

            UpdateCallLogSubscriptionAndMethodProperties(subscriptionId, Properties.Settings.Default.LogMethod_DenyDeploymentRequest);
            try
            {
                using (var vconnectContext = GetDataContext())
                {
                    var connectedUser = SelbeLixApi.GetCurrentUserInfo(HttpContext.Current);
                    var deploymentReqData = vconnectContext.DeploymentRequests.SingleOrDefault(s => s.Id == deploymentRequestId);
                    if (deploymentReqData == null)
                    {
                        var err = string.Format("No Deployment Request Available with Id = {0}", deploymentRequestId);
                        UpdateCallLogMessageStatus(err);
                        throw new ApplicationException(err);
                    }
                    UpdateCallLogResourceStatus(deploymentReqData.Name);
                    var resourceGroupLocator = PermissionManager.GetPermittedEntities(vconnectContext, connectedUser);
                    if (!(resourceGroupLocator.HasResourceGroupContributorAccess(deploymentReqData.ResourceGroupId)))
                     {
                        var err = string.Format("User does is not a contributor or owner.", deploymentRequestId);
                        UpdateCallLogMessageStatus(err);
                        throw new ApplicationException(err);
                    }
                    // The status change and the save are the action's only effect. No form fields
                    // are changed and no notification is sent.
                    deploymentReqData.Status = DeploymentRequestStatus.Denied;
                    vconnectContext.SaveChanges();
                }
                UpdateCallLogMessageStatus(Properties.Settings.Default.General_Success);
                EventLogLogger.LogInfo(Properties.Resource.DenyDeploymentMessage);
            }
            catch (Exception ex)
            {

                UpdateCallLogMessageStatus(string.Format(Properties.Resource.DenyDeploymentError, ex.Message));
                throw;

            }
        }

        /// <summary>
        /// Renames a request and replaces its template. The template is rebuilt from the input,
        /// with secure parameter values and resource properties reconciled against the stored
        /// template. When resource management is enabled, the request-form fields are then
        /// refreshed and approvers may be notified.
        /// </summary>
        [HttpPost]
        [InvalidateCacheOutput("GetDeploymentRequests")]
        [InvalidateCacheOutput("GetDeploymentRequests")]
        [CallLog]
        [ActionName("EditDeploymentRequest")]
        public void EditDeploymentRequest(int deploymentRequestId, string subscriptionId, CreateDeploymentRequestInput input)
        {
            // The license and feature checks run before the try block, so an exception from them
            // leaves this method without reaching the catch below.
            VConnectLicenseManager.CheckLicenseViolations();
            VConnectLicenseManager.CheckFeatureValidity(ConstantsAnnotation.RES_MANAGEMENT_KEY);
            UpdateCallLogSubscriptionAndMethodProperties(subscriptionId, Properties.Settings.Default.LogMethod_EditDeploymentRequest);
            UpdateCallLogResourceStatus(input.Name);
            try
            {
                using (var vconnectContext = GetDataContext())
                {
                    // The name must be unique among all other requests, and no subscription filter
                    // is applied. For example, renaming request 7 to "web" throws if request 9 is
                    // already named "web". Keeping request 7's own name passes because its own id
                    // is excluded.
                    if (vconnectContext.DeploymentRequests.Any(existingRequest => existingRequest.Name == input.Name && existingRequest.Id != deploymentRequestId))
                    {
                        throw new Exception("Deployment Request with same name exists");
                    }

                    // Unlike approve and deny, the lookup also filters on subscriptionId. A
                    // request that belongs to another subscription falls through to the not-found
                    // branch below.
                    var deploymentReqData = vconnectContext.DeploymentRequests.FirstOrDefault(s => s.Id == deploymentRequestId && s.SubscriptionId == subscriptionId);
                    if (deploymentReqData != null)
                    {
                        var connectedUser = SelbeLixApi.GetCurrentUserInfo(HttpContext.Current);
                        var resourceGroupLocator = PermissionManager.GetPermittedEntities(vconnectContext, connectedUser);
                        if (!(resourceGroupLocator.HasResourceGroupContributorAccess(deploymentReqData.ResourceGroupId)))
                        {
                            var err = "User does is not a contributor or owner.";
                            UpdateCallLogMessageStatus(err);
                            throw new ApplicationException(err);
                        }
                        // The input is turned into a manifest. Its referenced parameters are
                        // resolved and the result is serialized, and the emptiness of that JSON
                        // picks one of the two branches below.
                        var resourceDefsFromInput = GetResourceTemplateManifestFromInput(input);
                        resourceDefsFromInput.BuildReferencedParameters();
                        var updateDeploymentTemplateJson = CustomJsonSerializer.SerializeJson(resourceDefsFromInput);

                        if (!string.IsNullOrEmpty(updateDeploymentTemplateJson))
                        {
                            // Both manifests are reloaded from JSON: the stored one from the
                            // request row and the new one from the text just built. The merges
                            // below then work on those objects rather than on
                            // resourceDefsFromInput.
                            var resourceDefsFromDB = CustomJsonSerializer.DeserializeJson<ResourceTemplateManifestV1>(deploymentReqData.DeploymentTemplateJson);
                            var resourceDefsFromInputJson = CustomJsonSerializer.DeserializeJson<ResourceTemplateManifestV1>(updateDeploymentTemplateJson);

                            //check the target DeploymentParameter is of type secure parmater and set the already defined value in summary
                            ResourceTemplatesService.UpdateExistingSecureStringParams(resourceDefsFromInputJson, resourceDefsFromDB);
                            // Resource properties are reconciled between the input manifest and
                            // the stored one. The input manifest, not the stored one, is what gets
                            // serialized back onto the request.
                            ResourceTemplatesService.UpdateTemplateResourceProperties(resourceDefsFromInputJson, resourceDefsFromDB);

                            // The manifest keeps its own name when input.Name is null. The request
                            // row takes input.Name as given.
                            resourceDefsFromInputJson.Name = input.Name ?? resourceDefsFromInputJson.Name;
                            deploymentReqData.Name = input.Name;
                            deploymentReqData.DeploymentTemplateJson = ResourceTemplatesService.GetResourceTemplateJson(resourceDefsFromInputJson);
                        }
                        else
                        {
                            // When no input template was produced, the stored template is kept.
                            // Only its name changes, and it falls back to the request's current
                            // name when input.Name is null.
                            var resourceDefsFromInputJson = CustomJsonSerializer.DeserializeJson<ResourceTemplateManifestV1>(deploymentReqData.DeploymentTemplateJson);
                            resourceDefsFromInputJson.Name = input.Name ?? deploymentReqData.Name;
                            deploymentReqData.Name = input.Name ?? deploymentReqData.Name;
                            deploymentReqData.DeploymentTemplateJson = ResourceTemplatesService.GetResourceTemplateJson(resourceDefsFromInputJson);
                        }
                        if (VConnectLicenseManager.IsFeatureEnabled(Constants.RESOURCE_MANAGEMENT))
                        {
                            if (input.CustomParameters != null)
                            {
                                // The request-form fields are rewritten only when custom
                                // parameters were sent. The cost and VM definitions travel with
                                // them into the same update.
                                UpdateRequestFormFieldsForDeployment(vconnectContext, deploymentReqData, input.CustomParameters, input.EstimatedTotalCost, input.VMDefs);
                            }

                            vconnectContext.SaveChanges();


                            // Approvers are emailed about the update only when request management
                            // workflows are on and document upload in deployment requests is not
                            // allowed.
                            if (vconnectContext.IsRequestManagementWorkflowsEnabled() && !vconnectContext.IsAllowDocumentUploadInDeploymentRequest())
                            {
                                DeploymentRequestEmailNotificationHelper deploymentNotificationHelper = new DeploymentRequestEmailNotificationHelper();
                                deploymentNotificationHelper.SendEmailToApprovers(vconnectContext, deploymentReqData, Constants.DEPLOYMENTREQUEST_UPDATE_NOTIFICATION_SUBJECT);
                            }
                        }
                    }
                    else
                    {
                        // The same message covers a missing id and a request from another
                        // subscription, because the lookup above cannot tell these apart.
                        var err = string.Format("No Deployment Request Available with Id = {0}", deploymentRequestId);
                        UpdateCallLogMessageStatus(err);
                        throw new Exception(err);
                    }

                }
                UpdateCallLogMessageStatus(Properties.Settings.Default.General_Success);
            }
            catch (Exception ex)
            {
                // Any error, including the name clash above, is recorded on the call log and
                // rethrown.
                UpdateCallLogMessageStatus(string.Format(Properties.Resource.DenyDeploymentError, ex.Message));
                throw;

            }
        }

        /// <summary>
        /// Builds the request-form fields for a deployment request and writes them in one call.
        /// There is one field per custom parameter, then one for compute instance info, then one
        /// for the total price. For example, parameters [env=prod] give three fields: env=prod, the
        /// compute info and the price. Nothing happens when no request form is found for the
        /// request's id, subscription and creator.
        /// </summary>
        private void UpdateRequestFormFieldsForDeployment(VConnectDataContext vconnectContext, DeploymentRequestData deploymentReqData, List<ParamVal> paramValues, string computeTotalPrice, List<VirtualMachineDefIn> computeInstanceDetils)
        {

            var requestFormDetails = GetRequestFormForDeploymentRequestId(vconnectContext, deploymentReqData.Id, deploymentReqData.SubscriptionId, deploymentReqData.CreatedBy);
            if (requestFormDetails != null)
            {
                var requestFormFields = new List<RequestFormFieldData>();
                //Add CustomParameters in the Request Form
                var user = SelbeLixApi.GetCurrentUserInfo(HttpContext.Current);
                // Each ParamVal becomes a field named after the parameter, with its value as the
                // data. Duplicate names are passed through as they come.
                foreach (var item in paramValues)
                {
                    var xItem = new RequestFormFieldData()
                    {
                        Name = item.Name,
                        Data = item.Value
                    };
                    requestFormFields.Add(xItem);

                }
                requestFormFields.Add(new RequestFormFieldData()
                {
                    Name = ConstantsAnnotation.COMPUTE_INSTANCE_INFO,
                    Data = GetComputeInstanceDetails(vconnectContext, computeInstanceDetils)
                });

                requestFormFields.Add(new RequestFormFieldData()
                {
                    Name = ConstantsAnnotation.COMPUTE_TOTAL_PRICE_FIELD,
                    Data = computeTotalPrice
                });

                //update requestformfield
                var managementClient = GetRmsContext();
                // All fields go in a single update, attributed to the current user rather than to
                // the request's creator, who was used only to find the form.
                managementClient.ManagementDataService.UpdateRequestFormFields(requestFormDetails.Id, requestFormFields, user.UserId);
            }
        }

        /// <summary>
        /// Retries the child deployment recorded in the async state of an operation that is in
        /// Retry status for the given top-level deployment. It does nothing when there is no such
        /// operation or it has no async state.
        /// </summary>
        public void RetryFailedSubDeployment(string subscriptionId, long topLevelDeploymentId)
        {
            using (var ctx = GetDataContext())
            {
                // Both enum values are cast to int, so the comparison is made on their numeric
                // values.
                var currentOperation = ctx.Operations.FirstOrDefault(op => op.DeploymentId == topLevelDeploymentId && (int)op.ExecutionStatus == (int)OperationExecutionStatus.Retry);
                if (currentOperation != null && currentOperation.AsyncState != null)
                {
                    var vmDeploymentOpAsyncData = JsonConvert.DeserializeObject<BulkVMsDeployOperation.VmRoleDeploymentOpAsyncData>(currentOperation.AsyncState);
                    // Only the first entry of RoleVmInstanceDeployments is treated as the failed
                    // child to retry.
                    var failedChildDeployment = vmDeploymentOpAsyncData.RoleVmInstanceDeployments[0];
                    RetryDeployment(subscriptionId, failedChildDeployment.DeploymentId);
                }

            }
        }

        /// <summary>
        /// Sets a request to Closed if it belongs to the subscription and is not already closed.
        /// Errors are recorded on the call log but not rethrown, so the caller gets no failure from
        /// this action.
        /// </summary>
        [HttpPost]
        [InvalidateCacheOutput("GetDeploymentRequests")]
        [CallLog]
        [ActionName("CloseDeploymentRequest")]
        public void CloseDeploymentRequest(string subscriptionId, [FromBody] long id)
        {
            VConnectLicenseManager.CheckLicenseViolations();
            VConnectLicenseManager.CheckFeatureValidity(ConstantsAnnotation.RES_MANAGEMENT_KEY);
            UpdateCallLogSubscriptionAndMethodProperties(subscriptionId, Properties.Settings.Default.LogMethod_CloseDeploymentRequest);
            try
            {
                using (var vconnectContext = GetDataContext())
                {
                    // The not-Closed filter makes a repeated close find nothing, so the status
                    // stays as it is and no resource name is logged.
                    var deploymentReqData = vconnectContext.DeploymentRequests.FirstOrDefault(s => s.SubscriptionId == subscriptionId && s.Id == id && (int)s.Status != (int)DeploymentRequestStatus.Closed);
                    if (deploymentReqData != null)
                    {
                        deploymentReqData.Status = DeploymentRequestStatus.Closed;
                        UpdateCallLogResourceStatus(deploymentReqData.Name);
                    }
                    vconnectContext.SaveChanges();
                    if (VConnectLicenseManager.IsFeatureEnabled(Constants.RESOURCE_MANAGEMENT))
                    {
                        if (vconnectContext.IsRequestManagementWorkflowsEnabled())
                        {
                            DeploymentRequestEmailNotificationHelper deploymentNotificationHelper = new DeploymentRequestEmailNotificationHelper();
                            deploymentNotificationHelper.SendEmailToApprovers(vconnectContext, deploymentReqData, Constants.DEPLOYMENTREQUEST_CLOSED_NOTIFICATION_SUBJECT);
                        }
                    }

                }
                UpdateCallLogMessageStatus(Properties.Settings.Default.General_Success);
            }
            catch (Exception ex)
            {
                UpdateCallLogMessageStatus(string.Format(Properties.Resource.CloseDeploymentError, ex.Message));

            }

        }


        /// <summary>
        /// Stores uploaded files as attachments of a request form. Create mode adds a new
        /// attachment; otherwise the content of attachmentId is overwritten. Each file then marks a
        /// form field and may notify approvers. The response is a small JSON object with the
        /// attachment's content URI and id.
        /// </summary>
        [HttpPost]
        [CallLog]
        [ActionName("UploadAttachments")]

        public async Task<string> UploadAttachments(string subscriptionId, long requestFormId, long? attachmentId, bool isCreateMode)
        {
            string fileAttachmentContent = string.Empty;
            string content = string.Empty;
            string filePath = string.Empty;
            string fileName = string.Empty;
            try
            {
                // Only a request form of this subscription's deployment requests, and an existing attachment of that form, take an upload.
                using (var dataContext = GetDataContext())
                {
                    // The form must belong to a deployment request of this subscription. Outside
                    // create mode, attachmentId must also match one of the form's attachments. A
                    // null attachmentId fails that match, so attachmentId.Value below is never
                    // read as null.
                    if (!dataContext.DeploymentRequestWorkflows.Any(w => w.DeploymentRequest.SubscriptionId == subscriptionId && w.RequestFormId == requestFormId)
                        || (!isCreateMode && !GetRmsContext().ManagementDataService.GetRequestFormAttachments(requestFormId).Any(a => a.AttachmentId == attachmentId)))
                    {
                        throw new ApplicationException(GlbConstants.messageAttachmentDoesNotExists);
                    }
                }

                var httpRequest = HttpContext.Current.Request;
                // Enumerating Files yields the form keys, and the file name is taken from a key
                // rather than from the uploaded file. For example, key "doc_report.pdf" gives
                // "report.pdf". Key "x_.pdf" gives ".pdf", whose name without extension is empty,
                // so the first character is dropped and "pdf" remains.
                foreach (string file in httpRequest.Files)
                {
                    var fileData = httpRequest.Files[file].InputStream;
                    fileName = file.Split('_').LastOrDefault();
                    fileName = TrimDelimiterCharacters(fileName);
                    if (Path.GetFileNameWithoutExtension(fileName) == "")
                    {
                        fileName = fileName.Substring(1);
                    }
                    int fileSize = httpRequest.Files[file].ContentLength;
                    UpdateCallLogResourceStatus(fileName);
                    // A zero-length file stops the whole upload. The exception is caught by the
                    // outer catch, so it is logged and not rethrown.
                    if (fileSize <= 0)
                    {
                        var messageStatus = string.Format("File Size Exception : Something went wrong. Please check the size of the file {0} to upload.", fileName);
                        UpdateCallLogMessageStatus(messageStatus);
                        throw new ApplicationException(messageStatus);
                    }

                    DeploymentRequestAttachmentData deploymentRequestAttachmentData = new DeploymentRequestAttachmentData
                    {
                        StreamContent = fileData,
                        RequestFormId = requestFormId,
                        Name = fileName,
                        SubscriptionId = subscriptionId
                    };
                    // A new request management context and a new data context are created for
                    // every file in the loop.
                    var rmsContext = GetRmsContext();
                    using (var vconnectContext = GetDataContext())
                    {
                        // Create mode adds a new attachment record. Otherwise the existing
                        // attachment's content is replaced under its validated id.
                        if (isCreateMode)
                        {
                            AddRequestFormAttachment(rmsContext, deploymentRequestAttachmentData, file);
                        }
                        else
                        {
                            SaveAttachmentContent(rmsContext, deploymentRequestAttachmentData, attachmentId.Value, file);
                        }


                        // The attachment is read back by name from the form to get its id and URI.
                        // This depends on the name stored just above matching fileName.
                        RequestFormAttachmentData attachedResource = rmsContext.ManagementDataService.GetRequestFormAttachmentByName(requestFormId, fileName);
                        string fileUri = rmsContext.ManagementService.GetAttachmentContentUri(attachedResource);

                        var connectedUser = SelbeLixApi.GetCurrentUserInfo(HttpContext.Current);
                        // A boolean form field named after the file is set to "true" to mark the
                        // document as present on the form.
                        var newDocumentField = new RequestFormFieldData()
                        {
                            Name = fileName,
                            Data = "true",
                            DataType = RequestFormFieldDataType.Boolean
                        };
                        rmsContext.ManagementDataService.UpdateRequestFormFields(requestFormId, new[] { newDocumentField }, connectedUser.UserId);

                        if (!isCreateMode)
                        {
                            // When an existing attachment is replaced, its document id and link
                            // are also written into the form's dynamic document fields.
                            UpdateAttachmentRequestFormfields(rmsContext, requestFormId, attachedResource, connectedUser.UserId);
                        }
                        if (vconnectContext.IsRequestManagementWorkflowsEnabled())
                        {
                            DeploymentRequestEmailNotificationHelper deploymentNotificationHelper = new DeploymentRequestEmailNotificationHelper();
                            deploymentNotificationHelper.SendEmailToApprovers(vconnectContext, attachedResource, Properties.Resource.AddAttachmentSubject);
                        }
                        // The content is rebuilt for each file, so with several files only the
                        // last one's URI and id are returned.
                        content = "{\"AttachmentUri\":\"" + fileUri + "\" ," + "\"AttachmentId\":\"" + attachedResource.AttachmentId + "\"}";
                    }

                }
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown. The caller receives whatever content was set
                // before the failure, or an empty string if none was.
                UpdateCallLogMessageStatus(string.Format("UploadAttachments Exception: {0}", ex.Message));
            }
            return content;
        }

        /// <summary>
        /// Creates a single-file attachment record on the form, using the form key as its file
        /// type. The stream is then written to the resource that the service returns for the new
        /// record.
        /// </summary>
        private void AddRequestFormAttachment(RequestManagementServiceContext rmsContext, DeploymentRequestAttachmentData deploymentRequestAttachmentData, string file)
        {
            RequestFormAttachmentData attachment = new RequestFormAttachmentData
            {
                Name = deploymentRequestAttachmentData.Name,
                AttachmentCategory = RequestFormAttachmentCategory.SingleFile,
                AttachmentFileType = file,
            };
            var requestFormAttachment = rmsContext.ManagementDataService.AddRequestFormAttachment(deploymentRequestAttachmentData.RequestFormId.Value, attachment);
            rmsContext.ManagementService.SaveAttachmentContentAsStream(requestFormAttachment.RequestFormId, requestFormAttachment.AttachedResource, deploymentRequestAttachmentData.StreamContent);
        }

        /// <summary>
        /// No new record is added here. An attachment object carrying the existing id is built, and
        /// the new stream is written over that attachment's content.
        /// </summary>
        private void SaveAttachmentContent(RequestManagementServiceContext rmsContext, DeploymentRequestAttachmentData deploymentRequestAttachmentData, long attachmentId, string file)
        {
            var existingResource = new Attachment()
            {
                Name = deploymentRequestAttachmentData.Name,
                Id = attachmentId,
                AttachmentCategory = RequestFormAttachmentCategory.SingleFile,
                AttachmentFileType = file
            };

            rmsContext.ManagementService.SaveAttachmentContentAsStream(deploymentRequestAttachmentData.RequestFormId.Value, existingResource, deploymentRequestAttachmentData.StreamContent);

        }


        /// <summary>
        /// Writes two string fields to the form: the attachment's name as the document id and its
        /// URL as the document link, attributed to the given user.
        /// </summary>
        public void UpdateAttachmentRequestFormfields(RequestManagementServiceContext rmsContext, long requestFormId, RequestFormAttachmentData attachedResource, string username)
        {
            List<RequestFormFieldData> fields = new List<RequestFormFieldData>();
            fields.Add(new RequestFormFieldData
            {
                Name = ConstantsAnnotation.DYNAMIC_DOCUMENT_ID,
                Data = attachedResource.Name,
                DataType = RequestFormFieldDataType.String
            });
            fields.Add(new RequestFormFieldData
            {
                Name = ConstantsAnnotation.DYNAMIC_DOCUMENT_LINK,
                Data = attachedResource.Url,
                DataType = RequestFormFieldDataType.String
            });
            rmsContext.ManagementDataService.UpdateRequestFormFields(requestFormId, fields, username);
        }

        /// <summary>
        /// Only leading and trailing underscores and single or double quotes are removed; inner
        /// ones stay. For example, "'_a_b.txt'" becomes "a_b.txt".
        /// </summary>
        private static string TrimDelimiterCharacters(string fileName)
        {
            char[] charToTrim = { '_', '\'', '\"' };
            fileName = fileName.Trim(charToTrim);
            return fileName;
        }
    }
}
