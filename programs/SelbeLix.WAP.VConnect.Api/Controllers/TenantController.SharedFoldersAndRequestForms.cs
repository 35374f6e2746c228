/*
 * Serves the tenant controller's Web API actions for Isilon shared folders (create, update,
 * delete, read connection settings) and for request forms, workflows and user prompts. Each folder
 * action first checks the Isilon license feature. It then runs its folder operation through
 * PersistenceServiceHelper.RepositoryFactory.Invoke on a thread-pool task and blocks the request
 * thread until that task ends. The request and prompt actions resolve the current user from
 * HttpContext and pass the work to RMS services from GetRmsContext or to inherited helpers, most
 * of them writing progress to the call log. CreateRequestWorkflow turns custom parameters into
 * typed form fields before SubmitRequestWorkflow sends them to RMS.
 */
using System;
using System.Activities;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Web;
using System.Web.Compilation;
using System.Web.Http;
using SelbeLix.Api;
using SelbeLix.Operations;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.Common.VConnect;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.Api.License;
using SelbeLix.WAP.VConnect.Api.Service;
using SelbeLix.WAP.VConnect.Common;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.Deployments;
using SelbeLix.WAP.VConnect.DataContracts.IsilonOneFS;
using SelbeLix.WAP.VConnect.DataContracts.RequestManagement;
using SelbeLix.WAP.VConnect.DataContracts.Roles;
using SelbeLix.WAP.VConnect.Persistence.Sql.Repositories;
using SelbeLix.WAP.VConnect.Platforms.IsilonOneFs;
using Trisul.Workflows.Contracts.Models.RequestForm;
using Trisul.Workflows.Contracts.Models.RequestManagement;
using Trisul.Workflows.Contracts.Models.Reporting;
using Trisul.Workflows.RequestManagement.Data.Submission;

namespace SelbeLix.WAP.VConnect.Api.Controllers
{
    public sealed partial class TenantController : AdminTenantCommonController
    {
        [HttpPost]
        [ActionName("CreateSharedFolder")]
        public SharedFolderOut CreateSharedFolder(string subscriptionId, SharedFolderIn folderInput)
        {
            // The license check comes before the data context is opened, and every folder action
            // repeats it.
            VConnectLicenseManager.CheckFeatureValidity(LicenseConstants.VCLic_IsilonEntitlement);

            using (var db1 = GetDataContext())
            {
                var result = new SharedFolderOut();
                var subscr = new SubscriptionsRepository(db1)
                    .GetSubscription(subscriptionId);

                // When GetSubscription gives null, no folder is created and the caller receives
                // the empty SharedFolderOut made above, not null and not an error.
                if (subscr != null)
                {
                    var subscribedQuotasIds = db1.GetSubscriptionLinkedQuotaIds(subscriptionId)
                        .ToArray();
                    var quotaService = new QuotasService(RepositoryFactory, true);
                    var quotasAdmin = quotaService.GetQuotaSettings(subscribedQuotasIds);

                    // Task.Run moves the async repository call onto a thread-pool thread, and
                    // .Result blocks this request until it ends; an exception inside surfaces
                    // wrapped in an AggregateException.
                    result = Task.Run(async () =>
                    {
                        return await PersistenceServiceHelper.RepositoryFactory.Invoke((tx, repoFactory) =>
                        {
                            // The transaction handed in by Invoke is cast to IVConnectRepository,
                            // so it must implement that interface or the cast throws
                            // InvalidCastException.
                            SharedFolderOut folder = IsilonRPFolders.CreateIsilonSharedFolder((IVConnectRepository)tx, subscr, folderInput);

                            // Complete is reached only when CreateIsilonSharedFolder returns; if
                            // that call throws, the transaction is left uncompleted.
                            tx.Complete();
                            return folder;
                        });
                    }).Result;
                }

                return result;
            }
        }

        [ActionName("UpdateSharedFolder")]
        [HttpPost]
        public SharedFolderOut UpdateSharedFolder(string subscriptionId, SharedFolderIn folderInput)
        {
            VConnectLicenseManager.CheckFeatureValidity(LicenseConstants.VCLic_IsilonEntitlement);

            using (var db1 = GetDataContext())
            {
                var result = new SharedFolderOut();

                // No subscription lookup happens here, unlike create: the raw subscriptionId goes
                // straight to UpdateIsilonSharedFolder, and the folder it returns becomes the
                // response.
                return Task.Run(async () =>
                {
                    return await PersistenceServiceHelper.RepositoryFactory.Invoke((trans, repoFactory) =>
                    {
                        SharedFolderOut folder = IsilonRPFolders.UpdateIsilonSharedFolder((IVConnectRepository)trans, subscriptionId, folderInput);

                        // As in create, Complete runs only after the update has returned without
                        // throwing.
                        trans.Complete();

                        return folder; ;
                    });
                }).Result;
            }
        }
        [HttpDelete]
        [ActionName("DeleteSharedFolder")]
        public void DeleteSharedFolder(string subscriptionId, string sharedFolderName, bool isForceDelete)
        {
            VConnectLicenseManager.CheckFeatureValidity(LicenseConstants.VCLic_IsilonEntitlement);

            using (var db1 = GetDataContext())
            {
                // Wait blocks until the delete has finished and rethrows any failure wrapped in an
                // AggregateException; on success the action returns nothing.
                Task.Run(async () =>
                {
                    await PersistenceServiceHelper.RepositoryFactory.Invoke((trans, repoFactory) =>
                    {
                        // isForceDelete is passed on unchanged, and DeleteIsilonSharedFolder alone
                        // decides what it changes.
                        IsilonRPFolders.DeleteIsilonSharedFolder((IVConnectRepository)trans, subscriptionId, sharedFolderName, isForceDelete);

                        trans.Complete();
                    });

                }).Wait();
            }
        }



        // <summary>
        // Get isilon connection details
        // </summary>
        [HttpGet]
        [ActionName("GetIsilonConnection")]
        public IsilonSettingData GetIsilonConnection(string subscriptionId)
        {
            VConnectLicenseManager.CheckFeatureValidity(LicenseConstants.VCLic_IsilonEntitlement);

            using (var db1 = GetDataContext())
            {
                // This is a read through the plain data context, with no repository transaction,
                // and the context is disposed after the settings are returned.
                var connectionDetails = IsilonRPSetting.GetIsilonSetting(db1, subscriptionId);
                return connectionDetails;
            }
        }


        [ActionName("CreateRequestWorkflow")]
        [CallLog]
        [HttpPost]
        public CreateRequestWorkflowResult CreateRequestWorkflow(string subscriptionId, CreateDeploymentRequestInput input)
        {
            // The subscription and method name go to the call log before validation, so even a
            // rejected request is logged under them.
            UpdateCallLogSubscriptionAndMethodProperties(subscriptionId, nameof(CreateRequestWorkflow));
            // A missing RequestDefinitionId fails with a plain Exception before any user lookup or
            // database access.
            if (!input.RequestDefinitionId.HasValue) throw new Exception("RequestDefinitionId must be set");

            // The null-conditional gives null when no user info is found, and the check below
            // treats that the same as an empty id.
            var userId = SelbeLixApi.GetCurrentUserInfo(HttpContext.Current)?.UserId;
            using (var db1 = GetDataContext())
            {
                // Without a signed-in user, the request is submitted under the subscription's
                // AdminId.
                if (string.IsNullOrEmpty(userId))
                {
                    var subscriptionData = db1.GetSubscriptionData(subscriptionId);
                    userId = subscriptionData.AdminId;
                }
            }

            UpdateCallLogMessageStatus("RequestDefinitionId Found");

            RequestFormFieldDataType customParamDataType;
            var fields = new List<RequestFormFieldData>();
            // With no CustomParameters, the form is submitted with an empty field list.
            if (input.CustomParameters != null)
                foreach (var parameter in input.CustomParameters)
                {
                    // Only these exact .NET type names get a typed field; the match is
                    // case-sensitive, so "system.boolean" falls to Other.
                    switch (parameter.Type)
                    {
                        case "System.Boolean":
                            customParamDataType = RequestFormFieldDataType.Boolean;
                            break;
                        case "System.Int32":
                            customParamDataType = RequestFormFieldDataType.Integer;
                            break;
                        case "System.String":
                            customParamDataType = RequestFormFieldDataType.Text;
                            break;
                        default://come from sapa api (string, currency, alphabetTextBox ,IPAddress ,AlphabetLabel,Number,ImageLabel)
                            customParamDataType = RequestFormFieldDataType.Other;
                            break;
                    }

                    // CustomType keeps the original type string only for Other fields. For
                    // example, "System.Decimal" gives DataType Other with CustomType
                    // "System.Decimal", while "System.Int32" gives Integer with an empty
                    // CustomType.
                    var field = new RequestFormFieldData()
                    {
                        Name = parameter.Name,
                        DataType = customParamDataType,
                        Data = parameter.Value,
                        CustomType = (customParamDataType == RequestFormFieldDataType.Other) ? parameter.Type : string.Empty
                    };

                    fields.Add(field);
                }
            // The cast cannot fail here because the HasValue check above has already passed; this
            // action never sends attachments.
            return SubmitRequestWorkflow(userId, input.Name, (long)input.RequestDefinitionId, fields, new List<RequestFormAttachmentData> { });
        }

        [HttpGet]
        [CallLog]
        [ActionName("RequestForms")]
        public List<RequestFormOut> GetRequestForms(string requestedUser, RequestFormState? state = null)
        {
            try
            {
                var results = new List<RequestFormOut>();
                // The forms come from the management data service for requestedUser and the
                // optional state, and each one is converted by GetRequestFormOut in the order
                // returned.
                var ress = GetRmsContext().ManagementDataService.GetRequestForms(requestedUser, state, null, 100, true, false);
                ress.ToList().ForEach(x => results.Add(GetRequestFormOut(x)));
                return results;
            }
            catch (Exception e)
            {
                // Any failure is swallowed: the stack trace goes to the call log and the caller
                // receives null instead of an error.
                UpdateCallLogMessageStatus("GetAllUserRequests failed. " + e.StackTrace);
            }
            return null;
        }
       
        [HttpPost]
        [ActionName("PendingRequestForms")]
        public DataTablesQueryResult<RequestFormOut> GetPendingRequestForms(string userIds, DateTime fromDateTime, DataTablesQuery query)
        {
            // The state is fixed to Pending by GetPendingRequests, and the non-nullable
            // fromDateTime is widened to DateTime? on the way.
            return GetPendingRequests(userIds, fromDateTime, query);
        }

        [ActionName("CompletedRequestForms")]
        [HttpPost]
        public DataTablesQueryResult<RequestFormOut> GetCompletedRequestForms(string userIds, DateTime fromDateTime, DataTablesQuery query)
        {
            // As above, but GetCompletedRequests fixes the state to Completed.
            return GetCompletedRequests(userIds, fromDateTime, query);
        }

        [ActionName("GetUserRequestsSummary")]
        [HttpGet]
        public UserRequestsSummary GetUserRequestsSummary(string subscriptionId)
        {
            var userInfo =  SelbeLixApi.GetCurrentUserInfo(HttpContext.Current);
            // The summary is keyed by the current user's id alone.
            return GetUserRequestsSummaryBase(userInfo.UserId);
        }

        // <Summary>
        // Update a particular prompt.
        // </Summary>
        [CallLog]
        [ActionName("UpdatePrompt")]
        [HttpPost]
        public PromptInfoOut UpdatePrompt(string subscriptionId, PromptResponseInput input)
        {
            // Prompt actions are guarded by the API-access entitlement, not the Isilon one.
            VConnectLicenseManager.CheckFeatureValidity(LicenseConstants.VCLic_ApiAccessEntitlement);

            var userInfo = SelbeLixApi.GetCurrentUserInfo(HttpContext.Current);
            UpdateCallLogSubscriptionAndMethodProperties(subscriptionId, "UpdatePrompt");
            // base. selects the inherited overload, which takes the input and the user id and does
            // the actual update.
            return base.UpdatePrompt(input, userInfo.UserId);
        }

        // <Summary>
        // Get all the current pending prompts for a user.
        // </Summary>
        // <param name="fromDateTime"> Get prompts from a particular date time.</param>
        [ActionName("PendingUserPrompts")]
        [HttpGet]
        public List<PromptInfoOut> GetPendingUserPrompts(string subscriptionId, DateTime? fromDateTime,
            long? startIndex, int? top)
        {
            VConnectLicenseManager.CheckFeatureValidity(LicenseConstants.VCLic_ApiAccessEntitlement);

            var userInfo = SelbeLixApi.GetCurrentUserInfo(HttpContext.Current);
            
            // The paging values go to the base method unchanged, whereas GetAllUserPrompts below
            // pages in memory.
            return base.GetPendingUserPrompts(userInfo.UserId, fromDateTime, startIndex, top);
        }

        // <Summary>
        // Get all the current completed prompts for a user.
        // </Summary>
        // <param name="fromDateTime"> Get prompts from a particular date time.</param>
        [ActionName("CompletedUserPrompts")]
        [HttpGet]
        public List<PromptInfoOut> GetCompletedUserPrompts(string subscriptionId, DateTime? fromDateTime,
            long? startIndex, int? top)
        {
            VConnectLicenseManager.CheckFeatureValidity(LicenseConstants.VCLic_ApiAccessEntitlement);

            var userInfo = SelbeLixApi.GetCurrentUserInfo(HttpContext.Current);
            
            return base.GetCompletedUserPrompts(userInfo.UserId, fromDateTime, startIndex, top);
        }

        
        [HttpGet]
        [ActionName("GetAllUserPrompts")]
        public List<PromptInfoOut> GetAllUserPrompts(string subscriptionId, DateTime? fromDateTime,
            long? startIndex, int? top)
        {
            VConnectLicenseManager.CheckFeatureValidity(LicenseConstants.VCLic_ApiAccessEntitlement);

            var userInfo = SelbeLixApi.GetCurrentUserInfo(HttpContext.Current);

            // The base helper returns every prompt from fromDateTime on, and paging is applied
            // here. For example, startIndex 20 and top 10 over 45 prompts give items 21 to 30, and
            // startIndex 40 gives only the last 5.
            IEnumerable<PromptInfoOut> prompts = GetAllUserPrompts(userInfo.UserId, fromDateTime);
            // Skip runs before Take, so startIndex counts from the start of the full list, and
            // each limit is applied only when supplied.
            if (startIndex.HasValue) prompts = prompts.Skip((int)startIndex.Value);
            if (top.HasValue) prompts = prompts.Take(top.Value);
            return prompts.ToList();
        }

        /// <summary>
        /// The form goes to the RMS management service, which creates the request form and its
        /// workflow; the final true is passed as it stands.
        /// </summary>
        [CallLog]
        private CreateRequestWorkflowResult SubmitRequestWorkflow(string userId, string name, long id, ICollection<RequestFormFieldData> fields, ICollection<RequestFormAttachmentData> attachments)
        {
            UpdateCallLogMessageStatus("Calling RMS to create a new request form and workflow.");

            try
            {
                return GetRmsContext().ManagementService.CreateRequestWorkflow(
                    id, name, fields, attachments, userId, true);
            }
            catch (Exception e)
            {
                // The event log gets the whole exception, stack trace included, while the call log
                // gets only its message; throw; then rethrows it with its original stack.
                EventLogLogger.LogError(
                    $"CreateWorkflow failed. created deployment resource{e}");

                UpdateCallLogMessageStatus($"CreateWorkflow failed. created deployment resource{e.Message}");
                throw;
            }
        }




        [ActionName("UpdateRequestForm")]
        [CallLog]
        [HttpPost]
        public RequestFormOut UpdateRequestForm(UpdateRequestFormStatusInput input)
        {
            try
            {
                SelbeLixApi.GetCurrentUserInfo(HttpContext.Current);
                // On failure the caller gets null, with only a call-log message recording the
                // error.
                return UpdateRequestFormStatus(input);
            }
            catch (Exception e)
            {
                UpdateCallLogMessageStatus($"UpdateRequestForm failed. {e.Message}");
            }
            return null;
        }

        [CallLog]
        [ActionName("CancelDeploymentRequest")]
        [HttpPost]
        public void CancelDeploymentRequest(string subscriptionId,  [FromBody] long requestFormId)
        {
            try
            {
                var userInfo = SelbeLixApi.GetCurrentUserInfo(HttpContext.Current);
                UpdateCallLogSubscriptionAndMethodProperties(subscriptionId, nameof(CancelDeploymentRequest));
                // The workflow is cancelled through the inherited CancelWorkflow with the current
                // user's id.
                CancelWorkflow(requestFormId
                    , userInfo.UserId);
            }
            catch (Exception e)
            {
                // Unlike UpdateRequestForm, a failure here is logged and then rethrown to the
                // caller.
                UpdateCallLogMessageStatus($"UpdateRequestForm failed: {e.Message}");
                throw;
            }
        }

        public DataTablesQueryResult<RequestFormOut> GetPendingRequests(string userIds, DateTime? fromDateTime, DataTablesQuery queryIn)
        {
            // The state goes to GetRequestForms2 as its enum name, for example "Pending".
            return GetRequestForms2(userIds, fromDateTime, queryIn, RequestFormState.Pending.ToString());
        }

        public DataTablesQueryResult<RequestFormOut> GetCompletedRequests(string userIds, DateTime? fromDateTime, DataTablesQuery queryIn)
        {
            // The same query as GetPendingRequests, but with the state name "Completed".
            return GetRequestForms2(userIds, fromDateTime, queryIn, RequestFormState.Completed.ToString());
        }
    }
}
