/*
 * Wraps admin HTTP endpoints for deployments, deployment requests, request forms, approval
 * prompts, connections and IP address pools as async methods. Each method builds a Uri with
 * CreateRequestUri from a base path constant, an action segment and a query string. It sends that
 * Uri through the shared httpClient as a GET or a JSON POST, passes the response to
 * EnsureSucessStatusCode, and then, where a value is returned, deserializes the body with
 * ReadAsAsync into the expected contract type. The methods keep no state of their own between
 * calls, so they can be called in any order. The all, pending and completed user prompt queries
 * share one private helper that differs only in the action path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.IpPools;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.Deployments;
using SelbeLix.WAP.VConnect.DataContracts.Provider;
using SelbeLix.WAP.VConnect.DataContracts.RequestManagement;
using SelbeLix.WAP.VConnect.DataContracts.ResourceTemplates;
using SelbeLix.WAP.VConnect.DataContracts.VM;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using Microsoft.WindowsAzure.Management.Models;
using Trisul.Workflows.Contracts.Models.RequestManagement;
using Trisul.Workflows.Contracts.Models.RequestForm;

namespace SelbeLix.WAP.VConnect.ApiClient
{
    public partial class SelbeLixAdminClient : AbstractSelbeLixClient
    {
        /// <summary>
        /// Lists data store names for a connection. This and the next call use the connections base
        /// path instead of the deployments base path, with the numeric id as the only query
        /// parameter, e.g. connectionId=12.
        /// </summary>
        public async Task<List<string>> GetDataStoreNames(int connectionId)
        {
            var queryString = $"connectionId={connectionId}";
            var requestUri = CreateRequestUri(ApiUrlConstants.UrlConnections + "/GetDataStoreNames", queryString);

            // ResponseContentRead makes the returned task complete only after the whole body is
            // buffered, so ReadAsAsync below reads from memory rather than from the open
            // connection; every GET in this class uses the same option.
            var response = await httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            // ReadAsAsync picks a media formatter from the response content type to turn the body
            // into the requested type, here a list of strings.
            var result = await response.Content.ReadAsAsync<List<string>>();
            return result;
        }

        public async Task<List<SubscriptionInfo>> GetAvailableConnectionSubscriptionsAsync(int connectionId)
        {
            var queryString = $"connectionId={connectionId}";
            var requestUri = CreateRequestUri(ApiUrlConstants.UrlConnections + "/GetAvailableConnectionSubscriptions", queryString);

            var response = await httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            var result = await response.Content.ReadAsAsync<List<SubscriptionInfo>>();
            return result;
        }

        /// <summary>
        /// Posts the whole input object as a JSON body with an empty query string and returns the
        /// VM configuration parsed from the response.
        /// </summary>
        public async Task<VMConfigOut> CreateVmDeployment(AdminDeployVmInput input)
        {
            var requestUri = CreateRequestUri(ApiUrlConstants.UrlDeploymentsBase + "/CreateVmDeployment", "");
            var response = await httpClient.PostAsJsonAsync(requestUri.ToString(), input);
            EnsureSucessStatusCode(response);

            var resp = await response.Content.ReadAsAsync<VMConfigOut>();
            return resp;
        }

        public async Task<QueryResult<DeploymentInfoOut>> GetDeploymentsAsync(Query gridOptions, string timestampValue)
        {
            // The timestamp is appended after the grid options' own query text with a leading &,
            // so the server receives both sets of parameters in one query. A null timestampValue
            // interpolates as an empty value (timestampValue=). A null gridOptions makes reading
            // AsQueryString throw a NullReferenceException before any request is sent.
            var queryString = gridOptions.AsQueryString + $"&timestampValue={timestampValue}";

            var requestUri = CreateRequestUri(ApiUrlConstants.UrlDeploymentsBase + "/Deployments", queryString);
            var response = await httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            var result = await response.Content.ReadAsAsync<QueryResult<DeploymentInfoOut>>();
            return result;
        }

        public async Task<DeploymentInfoOut> GetDeploymentAsync(long deploymentId)
        {
            var queryString = $"deploymentId={deploymentId}";

            var requestUri = CreateRequestUri(ApiUrlConstants.UrlDeploymentsBase + "/GetDeployment", queryString);
            var response = await httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            var result = await response.Content.ReadAsAsync<DeploymentInfoOut>();
            return result;
        }

        /// <summary>
        /// Has the same result type as GetDeploymentsAsync but sends no paging, filter or timestamp
        /// parameters at all.
        /// </summary>
        public async Task<QueryResult<DeploymentInfoOut>> GetAllDeploymentsAsync()
        {
            var requestUri = CreateRequestUri(ApiUrlConstants.UrlDeploymentsBase + "/GetAllDeployments", "");
            var response = await httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            var result = await response.Content.ReadAsAsync<QueryResult<DeploymentInfoOut>>();
            return result;
        }

        /// <summary>
        /// Returns the operation records of one deployment as a plain list rather than a paged
        /// QueryResult.
        /// </summary>
        public async Task<List<OperationInfoOut>> GetOperationsAsync(int deploymentId)
        {
            var queryString = $"deploymentId={deploymentId}";

            var requestUri = CreateRequestUri(ApiUrlConstants.UrlDeploymentsBase + "/GetOperations", queryString);
            var response = await httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            var result = await response.Content.ReadAsAsync<List<OperationInfoOut>>();
            return result;
        }

        /// <summary>
        /// The id travels twice: as the id query parameter and as the JSON body, which for a bare
        /// long is just the number, e.g. ?id=42 with body 42. No result is read, and the method
        /// returns as soon as EnsureSucessStatusCode returns.
        /// </summary>
        public async Task RetryDeploymentAsync(long id)
        {
            var queryString = $"id={id}";

            var requestUri = CreateRequestUri(ApiUrlConstants.UrlDeploymentsBase + "/RetryDeployment", queryString);
            var response = await httpClient.PostAsJsonAsync(requestUri.ToString(), id);
            EnsureSucessStatusCode(response);
        }

        /// <summary>
        /// The filtering criteria go in the JSON body instead of the query string, and the matches
        /// come back as an unpaged list.
        /// </summary>
        public async Task<List<DeploymentInfoOut>> GetDeploymentData(GetDeploymentInput input)
        {
            Uri requestUri = CreateRequestUri(ApiUrlConstants.UrlDeploymentsBase + "/GetDeploymentData", "");
            var response = await httpClient.PostAsJsonAsync(requestUri.ToString(), input);
            EnsureSucessStatusCode(response);

            var result = await response.Content.ReadAsAsync<List<DeploymentInfoOut>>();
            return result;
        }

        /// <summary>
        /// The input object carries everything the endpoint needs, so the query string is empty and
        /// nothing is read back.
        /// </summary>
        public async Task ForceRetryOperationAsync(ForceRetryOpInput input)
        {
            var requestUri = CreateRequestUri(ApiUrlConstants.UrlDeploymentsBase + "/ForceRetryOperation", "");
            var response = await httpClient.PostAsJsonAsync(requestUri.ToString(), input);
            EnsureSucessStatusCode(response);
        }

        /// <summary>
        /// Has the same id-in-query-and-body shape as RetryDeploymentAsync; only the action segment
        /// differs, as with the approve and cancel calls below.
        /// </summary>
        public async Task PauseDeploymentAsync(long id)
        {
            var queryString = $"id={id}";

            var requestUri = CreateRequestUri(ApiUrlConstants.UrlDeploymentsBase + "/PauseDeployment", queryString);
            var response = await httpClient.PostAsJsonAsync(requestUri.ToString(), id);
            EnsureSucessStatusCode(response);
        }

        public async Task ApproveDeploymentAsync(long id)
        {
            var queryString = $"id={id}";

            var requestUri = CreateRequestUri(ApiUrlConstants.UrlDeploymentsBase + "/ApproveDeployment", queryString);
            var response = await httpClient.PostAsJsonAsync(requestUri.ToString(), id);
            EnsureSucessStatusCode(response);
        }

        public async Task CancelDeploymentAsync(long id)
        {
            var queryString = $"id={id}";

            var requestUri = CreateRequestUri(ApiUrlConstants.UrlDeploymentsBase + "/CancelDeployment", queryString);
            var response = await httpClient.PostAsJsonAsync(requestUri.ToString(), id);
            EnsureSucessStatusCode(response);
        }

        /// <summary>
        /// Two overloads share this name. This one posts a CreateDeploymentRequestInput to
        /// CreateDeploymentRequest, and the one below posts template import data to
        /// CreateResourceDeploymentRequest. The argument types at the call site therefore choose
        /// the endpoint.
        /// </summary>
        public async Task<CreateDeploymentRequestResult> CreateDeploymentRequestAsync(string subscriptionId,
            CreateDeploymentRequestInput input)
        {
            var queryString = $"subscriptionId={subscriptionId}";
            var requestUri = CreateRequestUri(ApiUrlConstants.UrlDeploymentsBase + "/CreateDeploymentRequest", queryString);
            var response = await httpClient.PostAsJsonAsync(requestUri.AbsoluteUri, input);
            EnsureSucessStatusCode(response);

            var resp = await response.Content.ReadAsAsync<CreateDeploymentRequestResult>();
            return resp;
        }

        public async Task<CreateDeploymentRequestResult> CreateDeploymentRequestAsync(string subscriptionId,
            string resourceGroupName, ResourceTemplateImportData input, string deploymentName = null)
        {
            // deploymentName defaults to null, which interpolates as an empty value, so the query
            // always carries all three parameters. With no name given it ends in deploymentName=
            // with nothing after the equals sign.
            var queryString = $"subscriptionId={subscriptionId}&resourceGroupName={resourceGroupName}&deploymentName={deploymentName}";
            var requestUri = CreateRequestUri(ApiUrlConstants.UrlDeploymentsBase + "/CreateResourceDeploymentRequest", queryString);
            var response = await httpClient.PostAsJsonAsync(requestUri.AbsoluteUri, input);
            EnsureSucessStatusCode(response);

            var resp = await response.Content.ReadAsAsync<CreateDeploymentRequestResult>();
            return resp;
        }

        public async Task<List<DeploymentRequestInfoOut>> GetDeploymentRequestsAsync(bool isIncludeCompleted = false)
        {
            // A bool interpolates through ToString as True or False, so the default call sends
            // isIncludeCompleted=False.
            var requestUri = CreateRequestUri(ApiUrlConstants.UrlDeploymentsBase + "/DeploymentRequests", $"isIncludeCompleted={isIncludeCompleted}");
            var response = await httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            var result = await response.Content.ReadAsAsync<List<DeploymentRequestInfoOut>>();
            return result;
        }

        /// <summary>
        /// Hits the same DeploymentRequests action as the list call above. The query key differs
        /// (id here, isIncludeCompleted there), and this call deserializes a single object instead
        /// of a list.
        /// </summary>
        public async Task<DeploymentRequestInfoOut> GetDeploymentRequestAsync(long id)
        {
            var queryString = $"id={id}";
            var requestUri = CreateRequestUri(ApiUrlConstants.UrlDeploymentsBase + "/DeploymentRequests", queryString);
            var response = await httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            var result = await response.Content.ReadAsAsync<DeploymentRequestInfoOut>();
            return result;
        }



        public async Task<SubmittedRequestFormDetails> GetRequestFormForDeploymentRequestId(long deploymentRequestId)
        {
            // The id is appended by string concatenation, giving e.g. deploymentRequestId=7; the
            // result is the submitted form tied to that deployment request.
            var requestUri = CreateRequestUri(ApiUrlConstants.UrlDeploymentsBase +
                                              "/GetRequestFormForDeploymentRequestId", $"deploymentRequestId=" +
                                                                                       deploymentRequestId);
            var response = await httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            var result = await response.Content.ReadAsAsync<SubmittedRequestFormDetails>();
            return result;
        }

        /// <summary>
        /// Looks up a request form by its own id rather than by a deployment request id.
        /// </summary>
        public async Task<RequestFormOut> GetReuestForm(long requestFormId)
        {
            var requestUri = CreateRequestUri(ApiUrlConstants.UrlDeploymentsBase +
                                              $"/GetRequestForm", $"requestFormId=" + requestFormId);
            var response = await httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            var result = await response.Content.ReadAsAsync<RequestFormOut>();
            return result;
        }

        /// <summary>
        /// Returns a single prompt for a request form id, while GetPromptRequests below
        /// deserializes a list for the same kind of id.
        /// </summary>
        public async Task<PromptInfoOut> GetPromptRequest(long requestFormId)
        {
            var requestUri = CreateRequestUri(ApiUrlConstants.UrlDeploymentsBase +
                                              "/PromptRequest", $"requestFormId=" + requestFormId);
            var response = await httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            var result = await response.Content.ReadAsAsync<PromptInfoOut>();
            return result;
        }


        public async Task<DataTablesQueryResult<RequestFormOut>> GetPendingRequestForms(DateTime dateTime,
            DataTablesQuery tableQuery)
        {
            // The cutoff is formatted with the invariant culture (month/day/year followed by the
            // time), so the text does not change with the machine's regional settings; the
            // DataTablesQuery itself goes in the JSON body of the POST.
            var queryString = $"fromDateTime={dateTime.ToString(System.Globalization.CultureInfo.InvariantCulture)}";
            var requestUri = CreateRequestUri(ApiUrlConstants.UrlDeploymentsBase + "/PendingRequestForms", queryString);
            var response = await httpClient.PostAsJsonAsync(requestUri.AbsoluteUri, tableQuery);
            EnsureSucessStatusCode(response);

            var result = await response.Content.ReadAsAsync<DataTablesQueryResult<RequestFormOut>>();
            return result;
        }

        /// <summary>
        /// Identical to GetPendingRequestForms apart from the CompletedRequestForms action segment.
        /// </summary>
        public async Task<DataTablesQueryResult<RequestFormOut>> GetCompletedRequestForms(DateTime dateTime,
            DataTablesQuery tableQuery)
        {
            var queryString = $"fromDateTime={dateTime.ToString(System.Globalization.CultureInfo.InvariantCulture)}";
            var requestUri = CreateRequestUri(ApiUrlConstants.UrlDeploymentsBase + "/CompletedRequestForms", queryString);
            var response = await httpClient.PostAsJsonAsync(requestUri.AbsoluteUri, tableQuery);
            EnsureSucessStatusCode(response);

            var result = await response.Content.ReadAsAsync<DataTablesQueryResult<RequestFormOut>>();
            return result;
        }

        public async Task<List<PromptInfoOut>> GetPromptRequests(long requestFormId)
        {
            var requestUri = CreateRequestUri(ApiUrlConstants.UrlDeploymentsBase + "/GetPromptRequests",
                $"requestFormId={requestFormId}");
            var response = await httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            var result = await response.Content.ReadAsAsync<List<PromptInfoOut>>();
            return result;
        }



        /// <summary>
        /// Returns the prompts of all users from the last seven days.
        /// </summary>
        public async Task<List<PromptInfoOut>> GetDeploymentRequestApprovals()
        {
            var loweBound = "/AllUserPrompts";
            // The cutoff is computed at call time as the current UTC instant minus seven whole
            // days, so each call moves the window forward.
            var cutOffDate = DateTime.UtcNow.AddDays(-7);
            // userId, startIndex and top are null, so the helper sends them as empty values. Only
            // the cutoff and the AllUserPrompts path narrow the query.
            return await GetUserPrompts(null, cutOffDate, null, null, loweBound);

        }

        public async Task<DataTablesQueryResult<PromptInfoOut>> GetRequestApprovals(string userId,
            DateTime dateTime, PromptState? state, DataTablesQuery tableQuery)
        {
            // A null state interpolates as empty (state=); otherwise the enum value's ToString
            // text is sent. Unlike the helper below, this posts a DataTablesQuery body and returns
            // a DataTables result rather than a plain list.
            var queryString = $"userId={userId}&fromDateTime={dateTime.ToString(System.Globalization.CultureInfo.InvariantCulture)}&state={state}";
            var requestUri = CreateRequestUri(ApiUrlConstants.UrlDeploymentsBase + "/UserPrompts", queryString);
            var response = await httpClient.PostAsJsonAsync(requestUri.AbsoluteUri, tableQuery);
            EnsureSucessStatusCode(response);

            var result = await response.Content.ReadAsAsync<DataTablesQueryResult<PromptInfoOut>>();
            return result;

        }


        public async Task<List<PromptInfoOut>> DeploymentRequestApprovalData(string subscriptionId,
            long deploymentRequestId)
        {
            // Returns approval prompts for one deployment request, with deploymentRequestId as the
            // query parameter.
            var queryString = $"deploymentRequestId={deploymentRequestId}";
            var requestUri = CreateRequestUri(ApiUrlConstants.UrlDeploymentsBase + "/GetDeploymentRequestApprovalData", queryString);
            var response = await httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            var result = await response.Content.ReadAsAsync<List<PromptInfoOut>>();
            return result;
        }

        /// <summary>
        /// Returns the prompt requests of a deployment request
        /// </summary>
        /// <param name="id">Unique identifier deployment request</param>
        public async Task<List<PromptInfoOut>> GetDeploymentRequestPromptsAsync(long id)
        {
            // The id here is a deployment request id, sent under the short key id.
            var queryString = $"id={id}";
            var requestUri = CreateRequestUri(ApiUrlConstants.UrlDeploymentsBase + "/DeploymentRequestPrompts", queryString);
            var response = await httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            var result = await response.Content.ReadAsAsync<List<PromptInfoOut>>();
            return result;
        }

        /// <summary>
        /// The pending and completed variants differ only in the action path they hand to
        /// GetUserPrompts, and every filter argument may be null.
        /// </summary>
        public async Task<List<PromptInfoOut>> GetPendingUserPromptsAsync(string userId, DateTime? fromDateTime,
    long? startIndex, int? top)
        {
            var loweBound = "/PendingUserPrompts";
            return await GetUserPrompts(userId, fromDateTime, startIndex, top, loweBound);
        }

        public async Task<List<PromptInfoOut>> GetCompletedUserPromptsAsync(string userId, DateTime? fromDateTime,
    long? startIndex, int? top)
        {
            var loweBound = "/CompletedUserPrompts";
            return await GetUserPrompts(userId, fromDateTime, startIndex, top, loweBound);
        }

        /// <summary>
        /// Shared by the all, pending and completed prompt queries; the last argument is the action
        /// segment appended to the deployments base path.
        /// </summary>
        private async Task<List<PromptInfoOut>> GetUserPrompts(string userId, DateTime? fromDateTime,
            long? startIndex, int? top, string userPromptsApi)
        {
            // Any null argument interpolates as an empty value, so every parameter is always
            // present in the query. Dates use invariant culture, like the other calls.
            var queryString =
                $"userId={userId}&fromDateTime={fromDateTime?.ToString(System.Globalization.CultureInfo.InvariantCulture)}&startIndex={startIndex}&top={top}";
            var requestUri = CreateRequestUri(ApiUrlConstants.UrlDeploymentsBase + userPromptsApi, queryString);
            var response = await httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            var result = await response.Content.ReadAsAsync<List<PromptInfoOut>>();
            return result;
        }

        /// <summary>
        /// Posts the prompt response and returns the prompt object as the server sends it back.
        /// </summary>
        public async Task<PromptInfoOut> UpdatePrompt(PromptResponseInput input)
        {
            var requestUri = CreateRequestUri(ApiUrlConstants.UrlDeploymentsBase + "/UpdatePrompt", "");
            var response = await httpClient.PostAsJsonAsync(requestUri.AbsoluteUri, input);
            EnsureSucessStatusCode(response);

            var result = await response.Content.ReadAsAsync<PromptInfoOut>();
            return result;
        }

        /// <summary>
        /// Acts on a deployment request, not a deployment. As with the other state-change calls,
        /// the id goes in both the query and the body.
        /// </summary>
        public async Task ApproveDeploymentRequestAsync(long id)
        {
            var queryString = $"id={id}";

            var requestUri = CreateRequestUri(ApiUrlConstants.UrlDeploymentsBase + "/ApproveDeploymentRequest", queryString);
            var response = await httpClient.PostAsJsonAsync(requestUri.ToString(), id);
            EnsureSucessStatusCode(response);
        }



        public async Task DenyDeploymentRequestAsync(long deploymentRequestId)
        {
            // The query key is id even though the parameter is named deploymentRequestId; the same
            // value is also posted as the JSON body.
            var queryString = $"id={deploymentRequestId}";

            var requestUri = CreateRequestUri(ApiUrlConstants.UrlDeploymentsBase + "/DenyDeploymentRequest", queryString);
            var response = await httpClient.PostAsJsonAsync(requestUri.ToString(), deploymentRequestId);
            EnsureSucessStatusCode(response);
        }

        /// <summary>
        /// Unlike the approve and deny calls, the id, new status and optional message travel
        /// together in one UpdateDeploymentRequestInput body, with an empty query.
        /// </summary>
        public async Task UpdateDeploymentRequestAsync(long deploymentRequestId, DeploymentRequestStatus status, string message = null)
        {
            var requestUri = CreateRequestUri(ApiUrlConstants.UrlDeploymentsBase + "/UpdateDeploymentRequest", "");
            var response = await httpClient.PostAsJsonAsync(requestUri.ToString(),
                new UpdateDeploymentRequestInput(){ DeploymentRequestId = deploymentRequestId, Status = status, Message = message});
            EnsureSucessStatusCode(response);
        }

        public async Task<DeploymentInfoOut> DeployApprovedDeploymentRequest(long deploymentRequestId)
        {
            // The id is sent in the query and again wrapped in a DeployDeploymentRequestInput
            // body. The response is read as the deployment produced from the approved request.
            var queryString = $"id={deploymentRequestId}";

            var requestUri = CreateRequestUri(ApiUrlConstants.UrlDeploymentsBase + "/DeployApprovedDeploymentRequest", queryString);
            var response =
                await httpClient.PostAsJsonAsync(requestUri.ToString(),
                    new DeployDeploymentRequestInput() {DeploymentRequestId = deploymentRequestId});
            EnsureSucessStatusCode(response);

            var resp = await response.Content.ReadAsAsync<DeploymentInfoOut>();
            return resp;
        }

        /// <summary>
        /// Has the same id-in-query-and-body shape as the deny call, and nothing is read back.
        /// </summary>
        public async Task DeleteDeploymentRequestAsync(long deploymentRequestId)
        {
            var queryString = $"id={deploymentRequestId}";

            var requestUri = CreateRequestUri(ApiUrlConstants.UrlDeploymentsBase + "/DeleteDeploymentRequest", queryString);
            var response = await httpClient.PostAsJsonAsync(requestUri.ToString(), deploymentRequestId);
            EnsureSucessStatusCode(response);
        }



        /// <summary>
        /// Reads the tenant parameters recorded for a service request, keyed by serviceRequestId in
        /// the query.
        /// </summary>
        public async Task<ServiceRequestTenantParamsOut> GetServiceRequestParameters(long serviceRequestId)
        {
            var queryString = $"serviceRequestId={serviceRequestId}";

            var requestUri = CreateRequestUri(ApiUrlConstants.UrlDeploymentsBase + "/GetServiceRequestParameters", queryString);
            var response = await httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);

            var result = await response.Content.ReadAsAsync<ServiceRequestTenantParamsOut>();
            return result;
        }

        public async Task<int> GetResourceGroupActiveDeploymentsCount(long deploymentRequestId)
        {
            var queryString = $"deploymentRequestId={deploymentRequestId}";

            var requestUri = CreateRequestUri(ApiUrlConstants.UrlDeploymentsBase + "/GetResourceGroupActiveDeploymentsCount", queryString);
            var response = await httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);
            // The body is a bare JSON number, deserialized straight into an int.
            return await response.Content.ReadAsAsync<int>();
        }

        /// <summary>
        /// Uses POST with the id in both the query and the body, and reads the response body as a
        /// bare JSON boolean.
        /// </summary>
        public async Task<bool> CheckResourceGroupAvailablityForDeployment(long deploymentRequestId)
        {
            var queryString = $"deploymentRequestId={deploymentRequestId}";

            var requestUri = CreateRequestUri(ApiUrlConstants.UrlDeploymentsBase + "/CheckResourceGroupAvailablityForDeployment", queryString);
            var response = await httpClient.PostAsJsonAsync(requestUri.ToString(), deploymentRequestId);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<bool>();
        }


        /// <summary>
        /// Calls the Get action under the IP address pool base path with no query and returns the
        /// pools as a list.
        /// </summary>
        public async Task<List<IpAddressPoolOut>> GetIpAddressPools()
        {
            var requestUri = CreateRequestUri(ApiUrlConstants.UrlIpAddressPoolBase + "/Get", "");
            var response = await httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<List<IpAddressPoolOut>>();
        }
    }
}
