using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.DataContracts.DataDomain;
using SelbeLix.WAP.VConnect.DataContracts.RequestManagement;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Trisul.Workflows.Contracts.Models.Connections;
using Trisul.Workflows.Contracts.Models.Logs;
using Trisul.Workflows.Contracts.Models.Reporting;
using Trisul.Workflows.Contracts.Models.RequestForm;
using Trisul.Workflows.Contracts.Models.RequestManagement;
using Trisul.Workflows.Contracts.Models.Templates;
using Trisul.Workflows.Contracts.Models.Tracking;
using Trisul.Workflows.Contracts.Models.WorkflowStore;

namespace SelbeLix.WAP.VConnect.ApiClient
{
    public partial class SelbeLixAdminClient : AbstractSelbeLixClient
    {
        /// <summary>
        /// Every call here follows the same pattern: build the URL from a base constant plus a
        /// route suffix, send the request, and check the status through EnsureSucessStatusCode
        /// before reading the body. The body is read only after a successful status, so a failed
        /// call never tries to deserialize an error payload.
        /// </summary>
        public async Task<TenantSubscriptionMTrees> GetMTreesForSubscriptionAsync(string subscriptionId, int connectionId)
        {
            // The subscription id is inserted into the query without URL encoding. Characters such
            // as '&', '=' or '#' in it would change the query that the server parses.
            string queryString = string.Format("subscriptionId={0}&connectionId={1}", subscriptionId, connectionId);
            Uri requestUri = CreateRequestUri(ApiUrlConstants.UrlDataDomainConnections + "/GetMTreesForSubscription", queryString);
            HttpResponseMessage response = await httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseContentRead);
            // This runs before ReadAsAsync so that an error response is not parsed as
            // TenantSubscriptionMTrees.
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<TenantSubscriptionMTrees>();
        }
        public async Task CreateMTreeAsync(string subscriptionId, int connectionId, MTree mtree)
        {
            string queryString = string.Format("subscriptionId={0}&connectionId={1}", subscriptionId, connectionId);
            Uri requestUri = CreateRequestUri(ApiUrlConstants.UrlDataDomainConnections + "/CreateMTree", queryString);
            HttpResponseMessage response = await httpClient.PostAsJsonAsync(requestUri.AbsoluteUri, mtree);
            EnsureSucessStatusCode(response);
        }
        public async Task UpdateMTreeAsync(string subscriptionId, int connectionId, MTree mtree)
        {
            string queryString = string.Format("subscriptionId={0}&connectionId={1}", subscriptionId, connectionId);
            Uri requestUri = CreateRequestUri(ApiUrlConstants.UrlDataDomainConnections + "/UpdateMTree", queryString);
            // Update uses PUT while create and delete use POST. Each verb must match the one the
            // server route accepts.
            HttpResponseMessage response = await httpClient.PutAsJsonAsync(requestUri.AbsoluteUri, mtree);
            EnsureSucessStatusCode(response);
        }
        public async Task DeleteMTreeAsync(string subscriptionId, int connectionId, MTree mtree)
        {
            string queryString = string.Format("subscriptionId={0}&connectionId={1}", subscriptionId, connectionId);
            Uri requestUri = CreateRequestUri(ApiUrlConstants.UrlDataDomainConnections + "/DeleteMTree", queryString);
            // The delete is sent as a POST with the MTree in the body, not as an HTTP DELETE, so
            // this must keep matching the server route's verb.
            HttpResponseMessage response = await httpClient.PostAsJsonAsync(requestUri.AbsoluteUri, mtree);
            EnsureSucessStatusCode(response);
        }

        /// <summary>
        /// Get requests summary of registered user
        /// </summary>
        /// <returns></returns>
        public async Task<UserRequestsSummary> GetUserRequestsSummary(string userId)
        {
            // The user id is not URL-encoded, so it is sent exactly as given.
            string queryString = string.Format("userId={0}", userId);
            Uri requestUri = CreateRequestUri(ApiUrlConstants.UrlRequestManagement + "/GetUserRequestsSummary", queryString);
            HttpResponseMessage response = await httpClient.GetAsync(requestUri.AbsoluteUri);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<UserRequestsSummary>();
        }

        #region Request management
        /// <summary>
        /// Submit request as per the request form details.
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public async Task<CreateRequestWorkflowResult> SubmitRequest(SubmitRequestInput input)
        {
            Uri requestUri = CreateRequestUri(ApiUrlConstants.UrlRequestManagement + "/SubmitRequest");
            var httpResponseMessage = await httpClient.PostAsJsonAsync(requestUri.ToString(), input);
            EnsureSucessStatusCode(httpResponseMessage);
            return await httpResponseMessage.Content.ReadAsAsync<CreateRequestWorkflowResult>();
        }
        /// <summary>
        /// Returns submitted requests. Use pagination inputs if required.
        /// </summary>
        /// <param name="requestedUserId">Registed user id. If the value is not supplied then all requests are returned.</param>
        /// <param name="state">Supply this input to filter list of submitted requests as per its state</param>
        /// <param name="startIndex">Starting index of submitted requests</param>
        /// <param name="take">Total number of requests need to be returned</param>
        /// <param name="isSortLatestFirst">If it is true then requests will be sorted as latest one first. For e.g. based on submitted time/last updated time</param>
        /// <returns></returns>
        public async Task<List<SubmittedRequestFormDetails>> GetSubmittedRequestForms(string requestedUserId = null, RequestFormState?
            state = null, long? startIndex = null, int take = 100, bool isIncludeDetails = true, bool isSortLatestFirst = false)
        {
            // Optional inputs left null are formatted as empty strings, e.g.
            // "requestedUserId=&state=&startIndex=&take=100...". The server therefore receives
            // every key, and must treat an empty value as "not supplied". Values are inserted
            // without URL encoding, so a user id containing '&' or '=' would split the query.
            string queryString = string.Format("requestedUserId={0}&state={1}&startIndex={2}&take={3}&isIncludeDetails={4}&isSortLatestFirst={5}",
                requestedUserId, state, startIndex, take, isIncludeDetails, isSortLatestFirst);
            Uri requestUri = CreateRequestUri(ApiUrlConstants.UrlRequestManagement + "/GetSubmittedRequestForms", queryString);
            HttpResponseMessage response = await httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<List<SubmittedRequestFormDetails>>();
        }

        /// <summary>
        /// Returns submitted requests. Use pagination inputs if required.
        /// </summary>
        /// <param name="requestedUserId">Registed user id. If the value is not supplied then all requests are returned.</param>
        /// <param name="startIndex">Starting index of submitted requests</param>
        /// <param name="take">Total number of requests need to be returned</param>
        /// <param name="isSortLatestFirst">If it is true then requests will be sorted as latest one first. For e.g. based on submitted time/last updated time</param>
        /// <param name="excludedStates">Exclude the requests that are in give set of states</param>
        /// <returns></returns>
        public async Task<List<SubmittedRequestFormDetails>> GetSubmittedRequestFormsExcludingStates(string requestedUserId = null,
            long? startIndex = null, int take = 100, bool isIncludeDetails = true, bool isSortLatestFirst = false,
            params RequestFormState[] excludedStates)
        {
            // Stays null when excludedStates is null, and string.Format writes null as an empty
            // value, so the server gets "excludedStatesCsv=" with nothing after it. An empty
            // params array instead gives the empty string from string.Join, which produces the
            // same query text.
            string excludedStatesCsv = null;
            if (excludedStates != null)
            {
                // Enum names rather than numbers are joined here, e.g. two states give
                // "StateA,StateB". The comma is only a separator because the list is not
                // URL-encoded, so the server must split on the same character.
                excludedStatesCsv = string.Join(",", excludedStates.Select(s => s.ToString()));
            }
            string queryString = string.Format("requestedUserId={0}&startIndex={1}&take={2}&isIncludeDetails={3}&isSortLatestFirst={4}&excludedStatesCsv={5}",
                requestedUserId, startIndex, take, isIncludeDetails, isSortLatestFirst, excludedStatesCsv);
            Uri requestUri = CreateRequestUri(ApiUrlConstants.UrlRequestManagement + "/GetSubmittedRequestFormsExcludingStates", queryString);
            HttpResponseMessage response = await httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<List<SubmittedRequestFormDetails>>();
        }

        /// <summary>
        /// Returns approval requests to a supplied portal admin in the Management plane.
        /// </summary>
        /// <param name="isIncludeCompleted">Whether completed or approved requests need to be returned or not.</param>
        /// <param name="startIndex">Starting index of submitted requests. Use pagination input if required.</param>
        /// <param name="take">Total number of requests need to be returned. Use pagination input if required.</param>
        /// <returns></returns>
        public async Task<List<ApprovalRequest>> GetRmsApprovalRequests(bool isIncludeCompleted = false, long? startIndex = null,
            int take = 100)
        {
            // The page-size argument is called take in this method's signature, but it is sent as
            // "top". Renaming the query key to "take" to match the other methods would change
            // which parameter the server reads.
            string queryString = string.Format("isIncludeCompleted={0}&startIndex={1}&top={2}", isIncludeCompleted, startIndex, take);
            Uri requestUri = CreateRequestUri(ApiUrlConstants.UrlRequestManagement + "/GetRmsApprovalRequests", queryString);
            HttpResponseMessage response = await httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<List<ApprovalRequest>>();
        }

        /// <summary>
        /// Returns pending user prompt requests. Use pagination inputs if required.
        /// </summary>
        /// <param name="userId">Registed user id. If the value is not supplied then all requests are returned.</param>
        /// <param name="fromDateTime">Start time to filter the requests.</param>
        /// <param name="startIndex">Starting index of requests. Use pagination input if required.</param>
        /// <param name="top">Total number of requests need to be returned. Use pagination input if required.</param>
        /// <returns></returns>
        public async Task<List<UserPromptRequest>> GetRmsPendingUserPromptRequests(string userId, DateTime? fromDateTime,
            long? startIndex, int? top)
        {
            // Only the route differs between pending and completed prompts. The query string is
            // built by the shared helper.
            string api = "/GetRmsPendingUserPromptRequests";
            return await GetRmsUserPromptRequests(userId, fromDateTime, startIndex, top, api);
        }

        /// <summary>
        /// Returns completed user prompt requests. Use pagination inputs if required.
        /// </summary>
        /// <param name="userId">Registed user id. If the value is not supplied then all requests are returned.</param>
        /// <param name="fromDateTime">Start time to filter the requests.</param>
        /// <param name="startIndex">Starting index of requests. Use pagination input if required.</param>
        /// <param name="top">Total number of requests need to be returned. Use pagination input if required.</param>
        /// <returns></returns>
        public async Task<List<UserPromptRequest>> GetRmsCompletedUserPromptRequests(string userId, DateTime? fromDateTime,
            long? startIndex, int? top)
        {
            string api = "/GetRmsCompletedUserPromptRequests";
            return await GetRmsUserPromptRequests(userId, fromDateTime, startIndex, top, api);
        }
        /// <summary>
        /// This is the shared body for the pending and completed user-prompt queries.
        /// userPromptsApi is the route suffix, including its leading slash, that is appended to the
        /// request-management base URL.
        /// </summary>
        private async Task<List<UserPromptRequest>> GetRmsUserPromptRequests(string userId, DateTime? fromDateTime,
           long? startIndex, int? top, string userPromptsApi)
        {
            // fromDateTime is formatted with the invariant culture's default DateTime format, like
            // the other calls, whatever the caller's culture. A null value is sent as an empty
            // parameter.
            string queryString = string.Format(System.Globalization.CultureInfo.InvariantCulture, "userId={0}&fromDateTime={1}&startIndex={2}&top={3}",
                userId, fromDateTime, startIndex, top);
            Uri requestUri = CreateRequestUri(ApiUrlConstants.UrlRequestManagement + userPromptsApi, queryString);
            HttpResponseMessage response = await httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<List<UserPromptRequest>>();
        }

        /// <summary>
        /// Cancel the workflow. RMS user cannot unsubmit the request
        /// </summary>
        /// <param name="instanceId">The backup job (request/workflow ) instance id to be cancelled</param>
        public async Task CancelWorkflowInstance(Guid instanceId)
        {
            Uri requestUri = CreateRequestUri(ApiUrlConstants.UrlRequestManagement + "/CancelWorkflowInstance");
            // Only the instance id is sent here. Any other fields of
            // WorkflowInstanceOperationInput keep their default values, unlike abort and
            // terminate, which pass the caller's whole input.
            HttpResponseMessage response = await httpClient.PostAsJsonAsync(requestUri.ToString(), new WorkflowInstanceOperationInput() { InstanceId = instanceId });
            EnsureSucessStatusCode(response);
        }

        /// <summary>
        /// Abort the backup job (workflow).
        /// </summary>
        /// <param name="input"></param>
        public async Task AbortWorkflowInstance(WorkflowInstanceOperationInput input)
        {
            Uri requestUri = CreateRequestUri(ApiUrlConstants.UrlRequestManagement + "/AbortWorkflowInstance");
            HttpResponseMessage response = await httpClient.PostAsJsonAsync(requestUri.ToString(), input);
            EnsureSucessStatusCode(response);
        }

        /// <summary>
        /// Terminate the backup job (workflow).
        /// </summary>
        /// <param name="input"></param>
        public async Task TerminateWorkflowInstance(WorkflowInstanceOperationInput input)
        {
            Uri requestUri = CreateRequestUri(ApiUrlConstants.UrlRequestManagement + "/TerminateWorkflowInstance");
            HttpResponseMessage response = await httpClient.PostAsJsonAsync(requestUri.ToString(), input);
            EnsureSucessStatusCode(response);
        }

        /// <summary>
        /// Returns the count of not completed workflow instances
        /// </summary>
        /// <returns></returns>
        public async Task<int> GetNotCompletedWorkflowInstancesCount()
        {
            Uri requestUri = CreateRequestUri(ApiUrlConstants.UrlRequestManagement + "/GetNotCompletedWorkflowInstancesCount");
            HttpResponseMessage response = await httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);
            // The body is deserialized as a bare JSON integer, so the server must return a number,
            // not a wrapping object.
            return await response.Content.ReadAsAsync<int>();
        }
        /// <summary>
        /// Returns not completed backup jobs
        /// </summary>
        /// <param name="take"></param>
        /// <param name="fromSurrogateInstanceId"></param>
        /// <returns></returns>
        public async Task<List<WorkflowInstanceData>> GetNotCompletedWorkflowInstances(int take = 100, long? fromSurrogateInstanceId = null)
        {
            // Keyset-style paging: pass the last surrogate id already received as
            // fromSurrogateInstanceId to get the next page of up to take items. A null value is
            // sent empty, which is meant to start from the beginning.
            Uri requestUri = CreateRequestUri(ApiUrlConstants.UrlRequestManagement + "/GetNotCompletedWorkflowInstances",
                string.Format("take={0}&fromSurrogateInstanceId={1}", take, fromSurrogateInstanceId));
            HttpResponseMessage response = await httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<List<WorkflowInstanceData>>();
        }

        /// <summary>
        /// Returns the count of all workflow instances
        /// </summary>
        /// <returns></returns>
        public async Task<int> GetAllWorkflowInstancesCount()
        {
            Uri requestUri = CreateRequestUri(ApiUrlConstants.UrlRequestManagement + "/GetAllWorkflowInstancesCount");
            HttpResponseMessage response = await httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<int>();
        }
        /// <summary>
        /// Returns all backup jobs
        /// </summary>
        /// <param name="take"></param>
        /// <param name="fromSurrogateInstanceId"></param>
        /// <returns></returns>
        public async Task<List<WorkflowInstanceData>> GetAllWorkflowInstances(int take = 100, long? fromSurrogateInstanceId = null)
        {
            Uri requestUri = CreateRequestUri(ApiUrlConstants.UrlRequestManagement + "/GetAllWorkflowInstances",
                string.Format("take={0}&fromSurrogateInstanceId={1}", take, fromSurrogateInstanceId));
            HttpResponseMessage response = await httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<List<WorkflowInstanceData>>();
        }

        /// <summary>
        /// Returns the count of runnable workflow instances
        /// </summary>
        /// <returns></returns>
        public async Task<int> GetRunnableWorkflowInstancesCount()
        {
            Uri requestUri = CreateRequestUri(ApiUrlConstants.UrlRequestManagement + "/GetRunnableWorkflowInstancesCount");
            HttpResponseMessage response = await httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<int>();
        }
        /// <summary>
        /// Returns runnable backup jobs
        /// </summary>
        /// <param name="take"></param>
        /// <param name="fromSurrogateInstanceId"></param>
        /// <returns></returns>
        public async Task<List<WorkflowInstanceData>> GetRunnableWorkflowInstances(int take = 100, long? fromSurrogateInstanceId = null)
        {
            Uri requestUri = CreateRequestUri(ApiUrlConstants.UrlRequestManagement + "/GetRunnableWorkflowInstances",
                string.Format("take={0}&fromSurrogateInstanceId={1}", take, fromSurrogateInstanceId));
            HttpResponseMessage response = await httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<List<WorkflowInstanceData>>();
        }

        /// <summary>
        /// Returns the status of a workflow instance
        /// </summary>
        /// <param name="instanceId"></param>
        /// <returns></returns>
        public async Task<WorkflowInstanceData> GetWorkflowInstanceData(Guid instanceId)
        {
            Uri requestUri = CreateRequestUri(ApiUrlConstants.UrlRequestManagement + "/GetWorkflowInstanceData",
                string.Format("instanceId={0}", instanceId));
            HttpResponseMessage response = await httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<WorkflowInstanceData>();
        }

        /// <summary>
        /// Returns all the logged messages during a workflow instance execution
        /// </summary>
        /// <param name="instanceId"></param>
        /// <returns></returns>
        public async Task<List<WorkflowInstanceMessage>> GetWorkflowInstanceMessages(Guid instanceId)
        {
            Uri requestUri = CreateRequestUri(ApiUrlConstants.UrlRequestManagement + "/GetWorkflowInstanceMessages",
                string.Format("instanceId={0}", instanceId));
            HttpResponseMessage response = await httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<List<WorkflowInstanceMessage>>();
        }

        public async Task<List<WorkflowInstanceEvent>> GetWorkflowInstanceEvents(Guid instanceId)
        {
            Uri requestUri = CreateRequestUri(ApiUrlConstants.UrlRequestManagement + "/GetWorkflowInstanceEvents",
                string.Format("instanceId={0}", instanceId));
            HttpResponseMessage response = await httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<List<WorkflowInstanceEvent>>();
        }

        public async Task<List<ActivityInstanceEvent>> GetActivityInstanceEvents(Guid instanceId)
        {
            Uri requestUri = CreateRequestUri(ApiUrlConstants.UrlRequestManagement + "/GetActivityInstanceEvents",
                string.Format("instanceId={0}", instanceId));
            HttpResponseMessage response = await httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<List<ActivityInstanceEvent>>();
        }

        public async Task<List<BookmarkResumptionEvent>> GetBookmarkResumptionEvents(Guid instanceId)
        {
            Uri requestUri = CreateRequestUri(ApiUrlConstants.UrlRequestManagement + "/GetBookmarkResumptionEvents",
                string.Format("instanceId={0}", instanceId));
            HttpResponseMessage response = await httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<List<BookmarkResumptionEvent>>();
        }

        public async Task<List<CustomTrackingEvent>> GetCustomTrackingEvents(Guid instanceId)
        {
            Uri requestUri = CreateRequestUri(ApiUrlConstants.UrlRequestManagement + "/GetCustomTrackingEvents",
                string.Format("instanceId={0}", instanceId));
            HttpResponseMessage response = await httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<List<CustomTrackingEvent>>();
        }

        public async Task<List<ExtendedActivityEvent>> GetExtendedActivityEvents(Guid instanceId)
        {
            Uri requestUri = CreateRequestUri(ApiUrlConstants.UrlRequestManagement + "/GetExtendedActivityEvents",
                string.Format("instanceId={0}", instanceId));
            HttpResponseMessage response = await httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<List<ExtendedActivityEvent>>();
        }

        public async Task<List<string>> GetNotificationTemplates()
        {
            Uri requestUri = CreateRequestUri(ApiUrlConstants.UrlRequestManagement + "/GetNotificationTemplates");
            HttpResponseMessage response = await httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<List<string>>();
        }

        public async Task<NotificationTemplateInfo> GetNotificationTemplate(string name)
        {
            // The template name is not URL-encoded. Names containing '&', '#' or spaces may reach
            // the server altered.
            Uri requestUri = CreateRequestUri(ApiUrlConstants.UrlRequestManagement + "/GetNotificationTemplate",
                string.Format("name={0}", name));
            HttpResponseMessage response = await httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<NotificationTemplateInfo>();
        }

        public async Task AddOrUpdateNotificationTemplate(NotificationTemplateInfo input)
        {
            Uri requestUri = CreateRequestUri(ApiUrlConstants.UrlRequestManagement + "/AddOrUpdateNotificationTemplate");
            HttpResponseMessage httpResponseMessage = await httpClient.PostAsJsonAsync(requestUri.ToString(), input);
            EnsureSucessStatusCode(httpResponseMessage);
        }

        public async Task DeleteNotificationTemplate(string name)
        {
            Uri requestUri = CreateRequestUri(ApiUrlConstants.UrlRequestManagement + "/DeleteNotificationTemplate");
            // The name is posted as a JSON string body, e.g. "welcome" goes out as "\"welcome\"".
            // The server action must bind the name from the body, not from the query.
            HttpResponseMessage httpResponseMessage = await httpClient.PostAsJsonAsync(requestUri.ToString(), name);
            EnsureSucessStatusCode(httpResponseMessage);
        }

        /// <summary>
        /// Add or update a RMS connection of any type 
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public async Task<Connection> AddOrUpdateRMSCustomConnection(Connection input)
        {
            // All add-or-update calls return the stored Connection as the server sent it back.
            // Callers should use that returned object rather than their own input, since the
            // server may fill in values such as the id.
            var requestUri = CreateRequestUri(ApiUrlConstants.UrlRequestManagement + "/AddOrUpdateRMSCustomConnection");
            HttpResponseMessage httpResponseMessage = await httpClient.PostAsJsonAsync(requestUri.ToString(), input);
            EnsureSucessStatusCode(httpResponseMessage);
            return await httpResponseMessage.Content.ReadAsAsync<Connection>();
        }
        /// <summary>
        /// Add or update a basic http connection
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public async Task<Connection> AddOrUpdateBasicHttpConnection(BasicHttpConnection input)
        {
            var requestUri = CreateRequestUri(ApiUrlConstants.UrlRequestManagement + "/AddOrUpdateBasicHttpConnection");
            HttpResponseMessage httpResponseMessage = await httpClient.PostAsJsonAsync(requestUri.ToString(), input);
            EnsureSucessStatusCode(httpResponseMessage);
            return await httpResponseMessage.Content.ReadAsAsync<Connection>();
        }

        public async Task<Connection> AddOrUpdateFileShareConnection(FileShareConnection input)
        {
            var requestUri = CreateRequestUri(ApiUrlConstants.UrlRequestManagement + "/AddOrUpdateFileShareConnection");
            HttpResponseMessage httpResponseMessage = await httpClient.PostAsJsonAsync(requestUri.ToString(), input);
            EnsureSucessStatusCode(httpResponseMessage);
            return await httpResponseMessage.Content.ReadAsAsync<Connection>();
        }

        public async Task<Connection> AddOrUpdateSmtpConnection(SmtpConnection input)
        {
            var requestUri = CreateRequestUri(ApiUrlConstants.UrlRequestManagement + "/AddOrUpdateSmtpConnection");
            HttpResponseMessage httpResponseMessage = await httpClient.PostAsJsonAsync(requestUri.ToString(), input);
            EnsureSucessStatusCode(httpResponseMessage);
            return await httpResponseMessage.Content.ReadAsAsync<Connection>();
        }

        public async Task<Connection> AddOrUpdateImapConnection(ImapConnection input)
        {
            var requestUri = CreateRequestUri(ApiUrlConstants.UrlRequestManagement + "/AddOrUpdateImapConnection");
            HttpResponseMessage httpResponseMessage = await httpClient.PostAsJsonAsync(requestUri.ToString(), input);
            EnsureSucessStatusCode(httpResponseMessage);
            return await httpResponseMessage.Content.ReadAsAsync<Connection>();
        }

        public async Task DeleteRequestManagementConnection(Guid id)
        {
            var requestUri = CreateRequestUri(ApiUrlConstants.UrlRequestManagement + "/DeleteRequestManagementConnection");
            // The Guid is posted as a JSON string in the body, not in the URL.
            HttpResponseMessage httpResponseMessage = await httpClient.PostAsJsonAsync(requestUri.ToString(), id);
            EnsureSucessStatusCode(httpResponseMessage);
        }

        public async Task<List<BasicHttpConnection>> GetBasicHttpConnections()
        {
            var requestUri = CreateRequestUri(ApiUrlConstants.UrlRequestManagement + "/GetBasicHttpConnections");
            HttpResponseMessage response = await httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<List<BasicHttpConnection>>();
        }

        public async Task<List<SmtpConnection>> GetSmtpConnections()
        {
            var requestUri = CreateRequestUri(ApiUrlConstants.UrlRequestManagement + "/GetSmtpConnections");
            HttpResponseMessage response = await httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<List<SmtpConnection>>();
        }
        #endregion
    }
}
