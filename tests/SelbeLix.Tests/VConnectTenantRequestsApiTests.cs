using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.RequestManagement;
using SelbeLix.WAP.VConnect.DataContracts.Roles;
using Trisul.Workflows.Contracts.Models.RequestForm;
using Trisul.Workflows.RequestManagementService;
using Xunit;
using static SelbeLix.Tests.VConnectApiHost;

namespace SelbeLix.Tests
{
    // The tenant's requests through TenantController (request forms and prompts, service requests);
    // own database selbelix_test_vconnect_tenant_requests.
    public class VConnectTenantRequestsApiTests
    {
        static readonly DatabaseSetting DbSetting = new DatabaseSetting("127.0.0.1", "selbelix_test_vconnect_tenant_requests", "selbelix", "selbelix");
        const string Rms = "Host=127.0.0.1;Database=selbelix_test_vconnect_tenant_requests_rms";

        [Fact]
        public void CreateRequestWorkflow_FilesTheTenantsRequestForm_WithItsTypedFields()
        {
            var factory = VConnectTestDatabase.Create(DbSetting);
            using (var repo = (VConnectDataContext)factory.Create())
            {
                repo.Subscriptions.Add(new SubscriptionData { SubscriptionId = "sub-req", SubscriptionName = "Tenant", AdminId = "tenant@example.test", CreatedTime = DateTime.UtcNow, UpdatedTime = DateTime.UtcNow, QuotaUpdatedTime = DateTime.UtcNow, DeletedTime = DateTime.UtcNow });
                repo.SaveChanges();
                repo.AddOrUpdateAppSetting("RequestManagementSettings", "IsRequestManagementWorkflowsEnabled", "True", false, "Admin");
                foreach (var name in new[] { "WorkflowStoreConnectionString", "WorkflowTrackingConnectionString", "RequestManagementConnectionString" })
                    repo.AddOrUpdateAppSetting("RequestManagementSettings", name, Rms, false, "Admin");
            }
            var input = new CreateDeploymentRequestInput
            {
                Name = "web farm",
                RequestDefinitionId = 7,
                CustomParameters = new List<ParamVal> { new ParamVal("Cores", "4", "System.Int32"), new ParamVal("Budget", "12.50", "currency") }
            };
            long formId;
            using (UseDatabase(DbSetting, new ConnectedUserInfo("tenant@example.test", new List<string>())))
            using (var client = Client())
            {
                var created = Read<Trisul.Workflows.Contracts.Models.RequestManagement.CreateRequestWorkflowResult>(client.PostAsJsonAsync("test/Tenant/CreateRequestWorkflow?subscriptionId=sub-req", input).Result);
                formId = created.RequestFormId.Value;
                var forms = Read<List<RequestFormOut>>(client.GetAsync("test/Tenant/RequestForms?requestedUser=tenant@example.test").Result);
                Assert.Equal("web farm", forms.Single(f => f.Id == formId).Title);
            }
            var form = RequestManagementServiceContext.CreateDefaultContext(Rms, Rms, Rms, null, null, null).ManagementDataService.GetRequestForm(formId);
            Assert.Equal(7, form.RequestDefinitionId);
            Assert.Equal(RequestFormFieldDataType.Integer, form.Fields.Single(f => f.Name == "Cores").DataType);
            var budget = form.Fields.Single(f => f.Name == "Budget");
            Assert.Equal(RequestFormFieldDataType.Other, budget.DataType);
            Assert.Equal("currency", budget.CustomType);
        }
    }
}
