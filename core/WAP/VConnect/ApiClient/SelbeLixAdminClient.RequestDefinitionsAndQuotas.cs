/*
 * Wraps the admin HTTP API for workflows, request form and request definitions, users, approval
 * tiers and participants, named quotas and custom connections as async methods on the shared
 * httpClient. Each method builds a URI with CreateRequestUri from one of three ApiUrlConstants
 * base paths, an action suffix and an optional query string. It then sends one request and passes
 * the response to EnsureSucessStatusCode before reading anything from it. Reads use GET with the
 * whole body buffered and deserialize it with ReadAsAsync. Writes send a JSON body through
 * PostAsJsonAsync or PutAsJsonAsync, and the quota delete uses HTTP DELETE with a query string. No
 * method calls another or keeps state of its own, so they can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using SelbeLix.WAP.VConnect.DataContracts.Quota;
using Trisul.Workflows.Contracts.Models.RequestManagement;
using SelbeLix.WAP.VConnect.DataContracts.RequestManagement;
using Trisul.Workflows.Contracts.Models.Connections;
using SelbeLix.WAP.VConnect.DataContracts.CustomConnection;

namespace SelbeLix.WAP.VConnect.ApiClient
{
    public partial class SelbeLixAdminClient : AbstractSelbeLixClient
    {
        // Workflows
        public async Task<SmtpConnection> GetSmtpConnection(Guid id)
        {
            // String.Format renders the Guid in its default hyphenated 32-digit form, and that
            // text becomes the id query value next to the GetSmtpConnection action path.
            Uri requestUri = CreateRequestUri(ApiUrlConstants.UrlRequestManagement + "/GetSmtpConnection",
                String.Format("id={0}", id));
            // ResponseContentRead makes GetAsync complete only after the whole body is buffered,
            // so the ReadAsAsync call that follows reads from memory rather than from the open
            // connection.
            HttpResponseMessage response = await this.httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseContentRead);
            // The response goes through EnsureSucessStatusCode before any content is read. Every
            // method in this class keeps that check-then-read order, so a change to failure
            // handling belongs in that shared helper rather than in each call.
            EnsureSucessStatusCode(response);
            // ReadAsAsync picks a media type formatter from the response Content-Type, so the
            // server has to answer in a format one of the formatters handles, such as JSON or XML.
            return await response.Content.ReadAsAsync<SmtpConnection>();
        }


        /// <summary>
        /// The empty query string leaves only the action path on the URI. The list comes back in
        /// whatever order the server writes it.
        /// </summary>
        public async Task<List<ImapConnection>> GetImapConnections()
        {
            Uri requestUri = CreateRequestUri(ApiUrlConstants.UrlRequestManagement + "/GetImapConnections",
                "");
            HttpResponseMessage response = await this.httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<List<ImapConnection>>();
        }

        /// <summary>
        /// Uses the same GET pattern as GetSmtpConnection against the IMAP action, with the Guid id
        /// formatted into the query the same way.
        /// </summary>
        public async Task<ImapConnection> GetImapConnection(Guid id)
        {
            Uri requestUri = CreateRequestUri(ApiUrlConstants.UrlRequestManagement + "/GetImapConnection",
                String.Format("id={0}", id));
            HttpResponseMessage response = await this.httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<ImapConnection>();
        }

        /// <summary>
        /// The list is typed as WorkflowDefinitionBase. The assembly and XAML getters that follow
        /// fetch a single definition as its concrete type by a long id.
        /// </summary>
        public async Task<List<WorkflowDefinitionBase>> GetWorkflowDefinitions()
        {
            Uri requestUri = CreateRequestUri(ApiUrlConstants.UrlRequestManagement + "/GetWorkflowDefinitions",
                "");
            HttpResponseMessage response = await this.httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<List<WorkflowDefinitionBase>>();
        }

        /// <summary>
        /// A long id formats with no separators, so 42 gives the query id=42.
        /// </summary>
        public async Task<AssemblyWorkflowDefinition> GetAssemblyWorkflowDefinition(long id)
        {
            Uri requestUri = CreateRequestUri(ApiUrlConstants.UrlRequestManagement + "/GetAssemblyWorkflowDefinition",
                String.Format("id={0}", id));
            HttpResponseMessage response = await this.httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<AssemblyWorkflowDefinition>();
        }

        /// <summary>
        /// Same shape as the assembly getter; only the action suffix and the deserialized type
        /// differ.
        /// </summary>
        public async Task<XamlWorkflowDefinition> GetXamlWorkflowDefinition(long id)
        {
            Uri requestUri = CreateRequestUri(ApiUrlConstants.UrlRequestManagement + "/GetXamlWorkflowDefinition",
                String.Format("id={0}", id));
            HttpResponseMessage response = await this.httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<XamlWorkflowDefinition>();
        }

        /// <summary>
        /// The whole definition is posted as JSON, and a definition read from the reply is
        /// returned. That result is a new deserialized instance, so input is not changed by the
        /// call.
        /// </summary>
        public async Task<AssemblyWorkflowDefinition> AddAssemblyWorkflowDefinition(AssemblyWorkflowDefinition input)
        {
            Uri requestUri = CreateRequestUri(ApiUrlConstants.UrlRequestManagement + "/AddAssemblyWorkflowDefinition", "");
            // The write methods pass the Uri as a string, while the GET methods pass the Uri
            // object; both address the same location.
            HttpResponseMessage response = await this.httpClient.PostAsJsonAsync<AssemblyWorkflowDefinition>(requestUri.ToString(), input);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<AssemblyWorkflowDefinition>();
        }

        /// <summary>
        /// Update also uses POST, not PUT, with the same body type as Add; only the action suffix
        /// tells them apart.
        /// </summary>
        public async Task<AssemblyWorkflowDefinition> UpdateAssemblyWorkflowDefinition(AssemblyWorkflowDefinition input)
        {
            Uri requestUri = CreateRequestUri(ApiUrlConstants.UrlRequestManagement + "/UpdateAssemblyWorkflowDefinition", "");
            HttpResponseMessage response = await this.httpClient.PostAsJsonAsync<AssemblyWorkflowDefinition>(requestUri.ToString(), input);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<AssemblyWorkflowDefinition>();
        }

        /// <summary>
        /// The XAML add and update mirror the assembly pair, with XamlWorkflowDefinition as the
        /// body and the result.
        /// </summary>
        public async Task<XamlWorkflowDefinition> AddXamlWorkflowDefinition(XamlWorkflowDefinition input)
        {
            Uri requestUri = CreateRequestUri(ApiUrlConstants.UrlRequestManagement + "/AddXamlWorkflowDefinition", "");
            HttpResponseMessage response = await this.httpClient.PostAsJsonAsync<XamlWorkflowDefinition>(requestUri.ToString(), input);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<XamlWorkflowDefinition>();
        }

        public async Task<XamlWorkflowDefinition> UpdateXamlWorkflowDefinition(XamlWorkflowDefinition input)
        {
            Uri requestUri = CreateRequestUri(ApiUrlConstants.UrlRequestManagement + "/UpdateXamlWorkflowDefinition", "");
            HttpResponseMessage response = await this.httpClient.PostAsJsonAsync<XamlWorkflowDefinition>(requestUri.ToString(), input);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<XamlWorkflowDefinition>();
        }

        /// <summary>
        /// A single delete serves both assembly and XAML definitions, because only the long id is
        /// sent.
        /// </summary>
        public async Task DeleteWorkflowDefinition(long id)
        {
            Uri requestUri = CreateRequestUri(ApiUrlConstants.UrlRequestManagement + "/DeleteWorkflowDefinition", "");
            // The id travels as the JSON body, not in the query, so 42 is sent as the body text
            // 42.
            HttpResponseMessage response = await this.httpClient.PostAsJsonAsync<long>(requestUri.ToString(), id);
            // No content is read after the check, so any body in the reply is discarded.
            EnsureSucessStatusCode(response);
        }

        // Request Form Definitions

        public async Task<List<RequestFormDefinition>> GetRequestFormDefinitions()
        {
            // Request form definitions follow the same list, get, add, update and delete layout as
            // workflow definitions, keyed by long ids.
            Uri requestUri = CreateRequestUri(ApiUrlConstants.UrlRequestManagement + "/GetRequestFormDefinitions",
                "");
            HttpResponseMessage response = await this.httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<List<RequestFormDefinition>>();
        }

        public async Task<RequestFormDefinition> GetRequestFormDefinition(long id)
        {
            Uri requestUri = CreateRequestUri(ApiUrlConstants.UrlRequestManagement + "/GetRequestFormDefinition",
                String.Format("id={0}", id));
            HttpResponseMessage response = await this.httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<RequestFormDefinition>();
        }

        /// <summary>
        /// The posted form definition and the returned one are separate objects; callers should
        /// take the returned one if they need what the server sent back.
        /// </summary>
        public async Task<RequestFormDefinition> AddRequestFormDefinition(RequestFormDefinition input)
        {
            Uri requestUri = CreateRequestUri(ApiUrlConstants.UrlRequestManagement + "/AddRequestFormDefinition", "");
            HttpResponseMessage response = await this.httpClient.PostAsJsonAsync<RequestFormDefinition>(requestUri.ToString(), input);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<RequestFormDefinition>();
        }

        public async Task<RequestFormDefinition> UpdateRequestFormDefinition(RequestFormDefinition input)
        {
            Uri requestUri = CreateRequestUri(ApiUrlConstants.UrlRequestManagement + "/UpdateRequestFormDefinition", "");
            HttpResponseMessage response = await this.httpClient.PostAsJsonAsync<RequestFormDefinition>(requestUri.ToString(), input);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<RequestFormDefinition>();
        }

        public async Task DeleteRequestFormDefinition(long id)
        {
            // Like the workflow delete, the id is posted as a bare JSON number in the body rather
            // than placed in the query.
            Uri requestUri = CreateRequestUri(ApiUrlConstants.UrlRequestManagement + "/DeleteRequestFormDefinition", "");
            HttpResponseMessage response = await this.httpClient.PostAsJsonAsync<long>(requestUri.ToString(), id);
            EnsureSucessStatusCode(response);
        }

        // Request definitions

        public async Task<List<RequestDefinition>> GetRequestDefinitions()
        {
            // Request definitions repeat the same layout again under their own action names on the
            // UrlRequestManagement base.
            Uri requestUri = CreateRequestUri(ApiUrlConstants.UrlRequestManagement + "/GetRequestDefinitions",
                "");
            HttpResponseMessage response = await this.httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<List<RequestDefinition>>();
        }

        public async Task<RequestDefinition> GetRequestDefinition(long id)
        {
            Uri requestUri = CreateRequestUri(ApiUrlConstants.UrlRequestManagement + "/GetRequestDefinition",
                String.Format("id={0}", id));
            HttpResponseMessage response = await this.httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<RequestDefinition>();
        }

        /// <summary>
        /// Add and update both POST a RequestDefinition and read one back; only the action suffix
        /// differs between them.
        /// </summary>
        public async Task<RequestDefinition> AddRequestDefinition(RequestDefinition input)
        {
            Uri requestUri = CreateRequestUri(ApiUrlConstants.UrlRequestManagement + "/AddRequestDefinition", "");
            HttpResponseMessage response = await this.httpClient.PostAsJsonAsync<RequestDefinition>(requestUri.ToString(), input);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<RequestDefinition>();
        }

        public async Task<RequestDefinition> UpdateRequestDefinition(RequestDefinition input)
        {
            Uri requestUri = CreateRequestUri(ApiUrlConstants.UrlRequestManagement + "/UpdateRequestDefinition", "");
            HttpResponseMessage response = await this.httpClient.PostAsJsonAsync<RequestDefinition>(requestUri.ToString(), input);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<RequestDefinition>();
        }

        public async Task DeleteRequestDefinition(long id)
        {
            // The delete sends the long id as the body and reads nothing back.
            Uri requestUri = CreateRequestUri(ApiUrlConstants.UrlRequestManagement + "/DeleteRequestDefinition", "");
            HttpResponseMessage response = await this.httpClient.PostAsJsonAsync<long>(requestUri.ToString(), id);
            EnsureSucessStatusCode(response);
        }

        // Participant Management
        public async Task<List<User>> GetUsers()
        {
            // Returns full User objects, whereas GetUserIds calls a separate action that returns
            // only identifiers.
            Uri requestUri = CreateRequestUri(ApiUrlConstants.UrlRequestManagement + "/GetUsers",
                "");
            HttpResponseMessage response = await this.httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<List<User>>();
        }

        /// <summary>
        /// AddUser and UpdateUser both POST the whole User and return the User deserialized from
        /// the reply.
        /// </summary>
        public async Task<User> AddUser(User input)
        {
            Uri requestUri = CreateRequestUri(ApiUrlConstants.UrlRequestManagement + "/AddUser", "");
            HttpResponseMessage response = await this.httpClient.PostAsJsonAsync<User>(requestUri.ToString(), input);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<User>();
        }

        public async Task<User> UpdateUser(User input)
        {
            Uri requestUri = CreateRequestUri(ApiUrlConstants.UrlRequestManagement + "/UpdateUser", "");
            HttpResponseMessage response = await this.httpClient.PostAsJsonAsync<User>(requestUri.ToString(), input);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<User>();
        }

        /// <summary>
        /// Users are keyed by a string id, unlike the long ids of the definitions.
        /// </summary>
        public async Task DeleteUser(string userId)
        {
            Uri requestUri = CreateRequestUri(ApiUrlConstants.UrlRequestManagement + "/DeleteUser",
                "");
            // The string is serialized as a JSON string literal, so the id u1 is sent as the body
            // "u1", quotes included.
            HttpResponseMessage response = await this.httpClient.PostAsJsonAsync<string>(requestUri.ToString(), userId);
            EnsureSucessStatusCode(response);
        }

        public async Task<List<String>> GetUserIds()
        {
            // The action path is /Users rather than a Get-prefixed name, and the body is read as a
            // plain list of strings.
            Uri requestUri = CreateRequestUri(ApiUrlConstants.UrlRequestManagement + "/Users",
                "");
            HttpResponseMessage response = await this.httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<List<string>>();
        }

        public async Task<User> GetUser(String userId)
        {
            // userId goes into the query string here, while DeleteUser sends it in the body.
            Uri requestUri = CreateRequestUri(ApiUrlConstants.UrlRequestManagement + "/User",
                String.Format("userId={0}", userId));
            HttpResponseMessage response = await this.httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<User>();
        }

        // Approval tiers
        public async Task<List<string>> GetApprovalTiers()
        {
            // Tiers are handled as plain names, so this returns strings rather than tier objects.
            Uri requestUri = CreateRequestUri(ApiUrlConstants.UrlRequestManagement + "/GetApprovalTiers", "");
            HttpResponseMessage response = await this.httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<List<string>>();
        }

        public async Task AddApprovalTier(string input)
        {
            Uri requestUri = CreateRequestUri(ApiUrlConstants.UrlRequestManagement + "/AddApprovalTier", "");
            // The new tier name is posted as a JSON string body.
            HttpResponseMessage response = await this.httpClient.PostAsJsonAsync<string>(requestUri.ToString(), input);
            EnsureSucessStatusCode(response);
        }

        public async Task UpdateApprovalTier(string tierName, string newTierName)
        {
            // The current name travels in the query and the new name in the body, so renaming t1
            // to t2 sends tierName=t1 with body "t2".
            Uri requestUri = CreateRequestUri(ApiUrlConstants.UrlRequestManagement + "/UpdateApprovalTier",
               String.Format("tierName={0}", tierName));
            HttpResponseMessage response = await this.httpClient.PostAsJsonAsync<string>(requestUri.ToString(), newTierName);
            EnsureSucessStatusCode(response);
        }

        public async Task DeleteApprovalTier(string tierName)
        {
            Uri requestUri = CreateRequestUri(ApiUrlConstants.UrlRequestManagement + "/DeleteApprovalTier", "");
            HttpResponseMessage response = await this.httpClient.PostAsJsonAsync<string>(requestUri.ToString(), tierName);
            EnsureSucessStatusCode(response);
        }

        /// <summary>
        /// userType defaults to UserType.Unknown when a caller omits it.
        /// </summary>
        public async Task AddApprovalParticipant(string tierName, string userId, ParticipantRoles role, UserType userType = UserType.Unknown)
        {
            Uri requestUri = CreateRequestUri(ApiUrlConstants.UrlRequestManagement + "/AddApprovalParticipant",
                String.Format("tierName={0}", tierName));
            // The Participant is built from the arguments; only ParticipantRole, UserId and Type
            // are set, and its other members keep their defaults.
            HttpResponseMessage response = await this.httpClient.PostAsJsonAsync<Participant>(requestUri.ToString(), new Participant { ParticipantRole = role, UserId = userId, Type = userType});
            EnsureSucessStatusCode(response);
        }

        /// <summary>
        /// Sends the same query and body shape as AddApprovalParticipant; only the action suffix
        /// differs.
        /// </summary>
        public async Task UpdateApprovalParticipant(string tierName, string userId, ParticipantRoles role, UserType userType = UserType.Unknown)
        {
            Uri requestUri = CreateRequestUri(ApiUrlConstants.UrlRequestManagement + "/UpdateApprovalParticipant",
               String.Format("tierName={0}", tierName));
            HttpResponseMessage response = await this.httpClient.PostAsJsonAsync<Participant>(requestUri.ToString(), new Participant { ParticipantRole = role, UserId = userId, Type = userType });
            EnsureSucessStatusCode(response);
        }

        /// <summary>
        /// Removes a participant by a numeric id sent as the body, whereas
        /// DeleteApprovalParticipantWithName identifies one by tier name and user id.
        /// </summary>
        public async Task DeleteApprovalParticipant(long id)
        {
            Uri requestUri = CreateRequestUri(ApiUrlConstants.UrlRequestManagement + "/DeleteApprovalParticipant", "");
            HttpResponseMessage response = await this.httpClient.PostAsJsonAsync<long>(requestUri.ToString(), id);
            EnsureSucessStatusCode(response);
        }

        public async Task DeleteApprovalParticipantWithName(string tierName, string userId)
        {
            Uri requestUri = CreateRequestUri(ApiUrlConstants.UrlRequestManagement + "/DeleteApprovalParticipantWithName",
                String.Format("tierName={0}", tierName));
            // Only UserId is set on the Participant, so ParticipantRole and Type go out at their
            // default values.
            HttpResponseMessage response = await this.httpClient.PostAsJsonAsync<Participant>(requestUri.ToString(), new Participant { UserId = userId });
            EnsureSucessStatusCode(response);
        }


        /// <summary>
        /// The tier name is the only input and travels in the query of a GET.
        /// </summary>
        public async Task<List<Participant>> GetApprovalTierParticipants(string tierName)
        {
            Uri requestUri = CreateRequestUri(ApiUrlConstants.UrlRequestManagement + "/GetApprovalTierParticipants",
               String.Format("tierName={0}", tierName));
            HttpResponseMessage response = await this.httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<List<Participant>>();
        }

        // Quotas
        public async Task<List<QuotaOut>> GetQuotas()
        {
            // Quota actions use the UrlNamedQuotas base instead of UrlRequestManagement.
            Uri requestUri = CreateRequestUri(ApiUrlConstants.UrlNamedQuotas + "/GetQuotas",
               "");
            HttpResponseMessage response = await this.httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<List<QuotaOut>>();
        }

        public async Task<QuotaOut> GetQuota(string quotaName)
        {
            // The quota name is placed in the query, so q1 gives quotaName=q1.
            Uri requestUri = CreateRequestUri(ApiUrlConstants.UrlNamedQuotas + "/GetQuota",
               String.Format("quotaName={0}", quotaName));
            HttpResponseMessage response = await this.httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<QuotaOut>();
        }
        /// <summary>
        /// AddQuotaAsync and CreateOrUpdateQuotaAsync both POST a QuotaIn, and UpdateQuotaAsync
        /// sends the same body with PUT. None of the three reads the response body.
        /// </summary>
        public async Task AddQuotaAsync(QuotaIn dataIn)
        {
            var requestUri = CreateRequestUri(ApiUrlConstants.UrlNamedQuotas + "/AddQuota", "");
            var response = await httpClient.PostAsJsonAsync<QuotaIn>(requestUri.ToString(), dataIn);
            EnsureSucessStatusCode(response);
        }

        public async Task UpdateQuotaAsync(QuotaIn dataIn)
        {
            var requestUri = CreateRequestUri(ApiUrlConstants.UrlNamedQuotas + "/UpdateQuota", "");
            // PUT carries the same QuotaIn JSON body that AddQuotaAsync posts.
            var response = await httpClient.PutAsJsonAsync<QuotaIn>(requestUri.ToString(), dataIn);
            EnsureSucessStatusCode(response);
        }

        public async Task CreateOrUpdateQuotaAsync(QuotaIn dataIn)
        {
            // Same verb and body as AddQuotaAsync; only the CreateOrUpdateQuota action suffix
            // differs.
            var requestUri = CreateRequestUri(ApiUrlConstants.UrlNamedQuotas + "/CreateOrUpdateQuota", "");
            var response = await httpClient.PostAsJsonAsync<QuotaIn>(requestUri.ToString(), dataIn);
            EnsureSucessStatusCode(response);
        }
        public async Task DeleteQuotaAsync(string quotaName)
        {
            // DELETE carries no body here, so the name must travel in the query, unlike the
            // POST-based deletes elsewhere in this class; q1 gives quotaName=q1.
            var query = $"quotaName={quotaName}";
            var requestUri = CreateRequestUri(ApiUrlConstants.UrlNamedQuotas + "/DeleteQuota", query);
            // DeleteAsync takes no HttpCompletionOption, and nothing is read from the reply after
            // the status check.
            var response = await httpClient.DeleteAsync(requestUri.ToString());
            EnsureSucessStatusCode(response);
        }

        // Custom Connections
        public async Task<List<CustomConnectionOut>> GetCustomConnections()
        {
            // Custom connection actions use the UrlCustomConnections base with the short suffixes
            // Get, Add, Update and Delete.
            Uri requestUri = CreateRequestUri(ApiUrlConstants.UrlCustomConnections + "/Get",
               "");
            HttpResponseMessage response = await this.httpClient.GetAsync(requestUri, HttpCompletionOption.ResponseContentRead);
            EnsureSucessStatusCode(response);
            return await response.Content.ReadAsAsync<List<CustomConnectionOut>>();
        }

        public async Task AddCustomConnectionsAsync(CustomConnectionIn connection)
        {
            var requestUri = CreateRequestUri(ApiUrlConstants.UrlCustomConnections + "/Add", "");
            // Posts the connection as JSON and returns nothing, so any server-assigned values are
            // not read back.
            var response = await httpClient.PostAsJsonAsync<CustomConnectionIn>(requestUri.ToString(), connection);
            EnsureSucessStatusCode(response);
        }

        public async Task UpdateCustomConnectionsAsync(CustomConnectionIn connection)
        {
            var requestUri = CreateRequestUri(ApiUrlConstants.UrlCustomConnections + "/Update", "");
            // Update uses PUT with the same CustomConnectionIn body that Add posts.
            var response = await httpClient.PutAsJsonAsync<CustomConnectionIn>(requestUri.ToString(), connection);
            EnsureSucessStatusCode(response);
        }

        /// <summary>
        /// Connection ids are int here rather than the long used for definitions.
        /// </summary>
        public async Task DeleteCustomConnectionsAsync(int connectionId)
        {
            var requestUri = CreateRequestUri(ApiUrlConstants.UrlCustomConnections + "/Delete", "");
            // The delete uses POST, not DELETE, with the id as a bare JSON number: connection 7 is
            // sent as the body 7.
            var response = await httpClient.PostAsJsonAsync<int>(requestUri.ToString(), connectionId);
            EnsureSucessStatusCode(response);
        }

    }
}
