/*
 * Drives request management through the hosted API end to end. Settings written first switch
 * workflows on and point the workflow store, tracking and request-management connections at one
 * database. The test registers an approver in a tier, submits a request as the requester, follows
 * it while it waits, and checks it is listed as accepted after approval. The approval is written
 * directly through the request-management service as the approver, using the same connection
 * string. The hosted request stays signed in as the requester throughout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web;
using SelbeLix.WAP.VConnect.Api.Utility;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.DataContracts.RequestManagement;
using Trisul.Workflows.Contracts.Models.RequestForm;
using Trisul.Workflows.Contracts.Models.RequestManagement;
using Trisul.Workflows.Contracts.Models.WorkflowStore;
using Trisul.Workflows.RequestManagementService;
using Xunit;
using static SelbeLix.Tests.VConnectApiHost;

namespace SelbeLix.Tests
{
    // Requests and approvals through the vConnect API's RequestManagementController on the
    // request-management service its start opens from the app settings (the Trisul stand-in);
    // own database selbelix_test_vconnect_requests.
    public class VConnectRequestsApiTests
    {
        static readonly DatabaseSetting DbSetting = new DatabaseSetting("127.0.0.1", "selbelix_test_vconnect_requests", "selbelix", "selbelix");
        /// <summary>
        /// All three request-management connection strings take this value, so workflow store,
        /// tracking and requests share one database.
        /// </summary>
        const string Rms = "Host=127.0.0.1;Database=selbelix_test_vconnect_requests_rms";

        // The app's database with the request-management settings; the request is signed in as that user.
        static IDisposable UseDatabase(string userName)
        {
            // The settings are written in a context that is disposed before the API scope opens,
            // so the API finds them already saved.
            using (var repo = (VConnectDataContext)VConnectTestDatabase.Create(DbSetting).Create())
            {
                repo.AddOrUpdateAppSetting("RequestManagementSettings", "IsRequestManagementWorkflowsEnabled", "True", false, "Admin");
                // Each connection setting gets the same value under the RequestManagementSettings
                // group.
                foreach (var name in new[] { "WorkflowStoreConnectionString", "WorkflowTrackingConnectionString", "RequestManagementConnectionString" })
                    repo.AddOrUpdateAppSetting("RequestManagementSettings", name, Rms, false, "Admin");
            }
            // The class's own UseDatabase hides the host's method of the same name, so the host's
            // version is called by its full name.
            var request = VConnectApiHost.UseDatabase(DbSetting);
            // Set after the host scope is opened, under the current-user key of the current
            // HttpContext, so the API sees the given user name as the signed-in user.
            HttpContext.Current.Items[HttpContextItemKeyConstants.CurrentUser] = userName;
            return request;
        }

        // A call whose action returns nothing.
        static void Ok(HttpResponseMessage response) => Assert.True(response.IsSuccessStatusCode, response.Content?.ReadAsStringAsync().Result);

        [Fact]
        public void Requests_ASubmittedRequestWaitsForItsTiersApprover_AndIsListedAcceptedOnceApproved()
        {
            long formId;
            using (UseDatabase("alice"))
            using (var client = Client())
            {
                // The admin registers the approver and puts him in an approval tier.
                var bob = Read<User>(client.PostAsJsonAsync("test/RequestManagement/AddUser", new User { UserId = "bob", DisplayName = "Bob", EmailAddress = "bob@example.test" }).Result);
                // AddUser returns the stored user, so its display name is checked to confirm the
                // registration.
                Assert.Equal("Bob", bob.DisplayName);
                // The tier name is posted as a bare JSON string body.
                Ok(client.PostAsJsonAsync("test/RequestManagement/AddApprovalTier", "Tier1").Result);
                // The participant is added as an Approver of Tier1, so the request's approval goes
                // to this user.
                Ok(client.PostAsJsonAsync("test/RequestManagement/AddApprovalParticipant?tierName=Tier1", new Participant { UserId = "bob", ParticipantRole = ParticipantRoles.Approver, Type = UserType.User }).Result);

                // alice submits a request; it waits for the tier's answer.
                var created = Read<CreateRequestWorkflowResult>(client.PostAsJsonAsync("test/RequestManagement/SubmitRequest", new SubmitRequestInput
                {
                    RequestDefinitionId = 1, Title = "vm for alice", IsStartWorkFlow = true,
                    Fields = { new RequestFormFieldData { Name = "VMName", DataType = RequestFormFieldDataType.String, Data = "app01" } },
                }).Result);
                // RequestFormId is nullable; .Value throws if submitting produced no form.
                formId = created.RequestFormId.Value;
                // The list is filtered by requesting user, and Single fails unless exactly one
                // entry has this form id.
                var mine = Read<List<SubmittedRequestFormDetails>>(client.GetAsync("test/RequestManagement/GetSubmittedRequestForms?requestedUserId=alice").Result).Single(f => f.Id == formId);
                // Before any answer the form stays Waiting.
                Assert.Equal(RequestFormState.Waiting, mine.State);
                // The submitted VMName field comes back among the pending form fields with its
                // value.
                Assert.Equal("app01", mine.PendingFormFields.Single(f => f.Name == "VMName").Value);
                // The started workflow instance must still be among the not-completed ones.
                Assert.Contains(Read<List<WorkflowInstanceData>>(client.GetAsync("test/RequestManagement/GetNotCompletedWorkflowInstances").Result), i => i.InstanceId == created.InstanceId);

                // The approval request tied to this form; its Id is the prompt id the approver
                // sees and answers below.
                var approval = Read<List<ApprovalRequest>>(client.GetAsync("test/RequestManagement/GetRmsApprovalRequests").Result).Single(a => a.RelatedRequestFormId == formId);
                Assert.Contains(Read<List<UserPromptRequest>>(client.GetAsync("test/RequestManagement/GetRmsPendingUserPromptRequests?userId=bob").Result), p => p.Id == approval.Id);

                // bob approves (the answer the approvers' prompt action passes to the service).
                RequestManagementServiceContext.CreateDefaultContext(Rms, Rms, Rms, null, null, null).ManagementService
                    .UpdatePromptResponse(new PromptResponse { PromptRequestId = approval.Id, ResponseJson = "\"ok\"", RespondedUserId = "bob" });

                // After the answer the prompt moves to the approver's completed prompts.
                Assert.Contains(Read<List<UserPromptRequest>>(client.GetAsync("test/RequestManagement/GetRmsCompletedUserPromptRequests?userId=bob").Result), p => p.Id == approval.Id);
                // The state filter narrows the requester's forms to Accepted ones, so this form
                // must now be accepted.
                Assert.Contains(Read<List<SubmittedRequestFormDetails>>(client.GetAsync("test/RequestManagement/GetSubmittedRequestForms?requestedUserId=alice&state=Accepted").Result), f => f.Id == formId);
            }
        }
    }
}
