/*
 * Exercises the tenant's request endpoints end to end: filing a request form, editing a service
 * request's tenant values, and approving a request that does not exist. Each test seeds its own
 * rows through VConnectDataContext, calls TenantController over HTTP as a given tenant user, and
 * then reads the result back from storage. For forms, the check reads the separate request
 * management store at Rms directly. For service requests, it deserializes the stored template JSON
 * and the deployment's input parameters.
 */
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
using SelbeLix.WAP.VConnect.DataContracts.ServiceRequests;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.Operations.Common;
using SelbeLix.Operations.Persistence.Sql;
using Newtonsoft.Json;
using ParamVal = SelbeLix.WAP.Common.ParamVal;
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
        /// <summary>
        /// One connection string serves the workflow store, workflow tracking and request
        /// management alike, in a database kept apart from the vConnect one.
        /// </summary>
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
            // Each custom parameter carries a type string. "System.Int32" on Cores becomes an
            // Integer field, while the unrecognised "currency" on Budget becomes Other with the
            // string kept as CustomType.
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
                // The form id is nullable in the result; .Value throws if the API returned none,
                // which fails the test here.
                formId = created.RequestFormId.Value;
                var forms = Read<List<RequestFormOut>>(client.GetAsync("test/Tenant/RequestForms?requestedUser=tenant@example.test").Result);
                Assert.Equal("web farm", forms.Single(f => f.Id == formId).Title);
            }
            // The form is read straight from the request management store, not through the API, to
            // see the field types as stored.
            var form = RequestManagementServiceContext.CreateDefaultContext(Rms, Rms, Rms, null, null, null).ManagementDataService.GetRequestForm(formId);
            Assert.Equal(7, form.RequestDefinitionId);
            Assert.Equal(RequestFormFieldDataType.Integer, form.Fields.Single(f => f.Name == "Cores").DataType);
            var budget = form.Fields.Single(f => f.Name == "Budget");
            Assert.Equal(RequestFormFieldDataType.Other, budget.DataType);
            Assert.Equal("currency", budget.CustomType);
        }

        [Fact]
        public void UpdateServiceRequest_StoresTheTenantsNewValuesOnTheRequestAndItsDeployment()
        {
            var factory = VConnectTestDatabase.Create(DbSetting);
            long requestId, deploymentId, waitingId;
            int commandId, connectionId;
            using (var repo = (VConnectDataContext)factory.Create())
            {
                // A custom (XaaS) connection's command with one value the tenant sets, and the service
                // request made of it, deployed as the approval makes it (AdminTenantCommonController.ApprovedDeployments).
                var connection = new PlatformConnectionData { ConnectionName = "xaas", ConnectionType = ConnectionTypeEnum.Custom, CreatedTime = DateTime.UtcNow, LastUpdatedTime = DateTime.UtcNow };
                repo.PlatformConnections.Add(connection);
                repo.SaveChanges();
                var category = new Category();
                // IsConfigurable marks Size as a value the tenant may change; its default S is
                // what the seeded request starts with.
                category.Parameters.Add(new Parameter { Name = "Size", Type = Parameter.StringType, IsConfigurable = true, DefaultValue = "S" });
                var section = new Section();
                section.Categories.Add(category);
                var paramDef = new ParamDef();
                paramDef.Sections.Add(section);
                // The connection was saved first so that its database-assigned ConnectionId is set
                // before the command refers to it.
                var command = new ResourceCommandData { DisplayName = "Bucket", ScriptPath = "bucket.ps1", ParamDefJson = JsonConvert.SerializeObject(paramDef), ConnectionId = connection.ConnectionId, ConnectionType = ConnectionTypeEnum.Custom };
                repo.ResourceCommands.Add(command);
                repo.SaveChanges();
                var values = new ParameterValues();
                values.Values.Add(new ParamVal("Size", "S", Parameter.StringType));
                var template = new BaseConnectionOperationTemplate("sub-svc", "tenant@example.test", connection.ConnectionId, "Custom", "bucket", new List<OperationTemplateItem>(), values, true, null, null);
                // The deployment is built from the template's own data, so its input parameters
                // start with Size = S.
                var deployment = repo.AddDeployment(new DeploymentData(template.GetDeploymentData()));
                repo.SaveChanges();
                deploymentId = deployment.DeploymentId;
                // DeploymentId ties this request to the deployment, whose stored parameters the
                // update is expected to rewrite as well.
                var request = new DeploymentRequestData { Name = "bucket", DeploymentTemplateJson = template.ToString(), SubscriptionId = "sub-svc", Type = RequestType.ServiceRequest, CreatedBy = "tenant@example.test", CreatedDateTime = DateTime.UtcNow, DeploymentId = deploymentId };
                repo.DeploymentRequests.Add(request);
                repo.SaveChanges();
                requestId = request.Id;
                // A second request still awaiting approval: no deployment is made yet.
                var waiting = new DeploymentRequestData { Name = "bucket-2", DeploymentTemplateJson = template.ToString(), SubscriptionId = "sub-svc", Type = RequestType.ServiceRequest, CreatedBy = "tenant@example.test", CreatedDateTime = DateTime.UtcNow };
                repo.DeploymentRequests.Add(waiting);
                repo.SaveChanges();
                waitingId = waiting.Id;
                commandId = command.CommandId;
                connectionId = connection.ConnectionId;
            }
            // Size goes from S to XL. The command and connection ids name the command whose
            // parameter definition holds Size.
            var input = new ServiceRequestTenantParamsInput { ServiceRequestId = requestId, CommandId = commandId, ConnectionId = connectionId, TenantParameters = new List<ParamVal> { new ParamVal("Size", "XL", Parameter.StringType) } };
            using (UseDatabase(DbSetting, new ConnectedUserInfo("tenant@example.test", new List<string>())))
            using (var client = Client())
            {
                var result = Read<CreateServiceRequestResult>(client.PostAsJsonAsync("test/Tenant/UpdateServiceRequest?subscriptionId=sub-svc", input).Result);
                Assert.Equal(requestId, result.DeploymentRequestId);
                // The same input is reused with only the request id changed, so the waiting
                // request also gets Size = XL.
                input.ServiceRequestId = waitingId;
                Assert.Equal(waitingId, Read<CreateServiceRequestResult>(client.PostAsJsonAsync("test/Tenant/UpdateServiceRequest?subscriptionId=sub-svc", input).Result).DeploymentRequestId);
            }
            using (var repo = (VConnectDataContext)factory.Create())
            {
                var stored = JsonConvert.DeserializeObject<BaseConnectionOperationTemplate>(repo.DeploymentRequests.Single(r => r.Id == requestId).DeploymentTemplateJson);
                Assert.Equal("XL", stored.CommandParams.Values.Single(v => v.Name == "Size").Value);
                // CommandParams is stored as text in the deployment's InputParameters, so a
                // substring check is enough to find the new value.
                Assert.Contains("XL", repo.Deployments.Single(d => d.DeploymentId == deploymentId).InputParameters["CommandParams"]);
                var waiting = JsonConvert.DeserializeObject<BaseConnectionOperationTemplate>(repo.DeploymentRequests.Single(r => r.Id == waitingId).DeploymentTemplateJson);
                // The waiting request has no deployment, yet its own template JSON is still
                // rewritten with XL.
                Assert.Equal("XL", waiting.CommandParams.Values.Single(v => v.Name == "Size").Value);
            }
        }

        [Fact]
        public void ApproveDeploymentRequest_OfAnUnknownRequest_AnswersTheError()
        {
            // A fresh database is created, so request 4711 has never existed.
            VConnectTestDatabase.Create(DbSetting);
            using (UseDatabase(DbSetting, new ConnectedUserInfo("tenant@example.test", new List<string>())))
            using (var client = Client())
            {
                // The body is only the bare request id; the API's error text names that id.
                var approved = client.PostAsJsonAsync("test/Tenant/ApproveDeploymentRequest?subscriptionId=sub-svc", 4711L).Result;
                Assert.False(approved.IsSuccessStatusCode);
                Assert.Contains("DeploymentRequest (4711) not found", approved.Content.ReadAsStringAsync().Result);
            }
        }
    }
}
