/*
 * Tests the admin's deployment endpoints end to end. Each test rebuilds its database with
 * VConnectTestDatabase.Create and seeds rows through one VConnectDataContext, which it then
 * disposes. It then calls the controller through an in-process HTTP client while UseDatabase
 * points the host at the same database with an admin identity. Finally it opens a new context to
 * check what the controller stored. The seeding context is saved and disposed before the request
 * so the controller reads those rows. The final context is new so the assertions query the
 * database, not entities the seeding context already tracks.
 */
using System;
using System.Linq;
using System.Net.Http;
using Microsoft.WindowsAzure.Management.Models;
using SelbeLix.Operations.Common;
using SelbeLix.Operations.Persistence.Sql;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.ResourceGroups;
using SelbeLix.WAP.VConnect.DataContracts.Roles;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using Xunit;
using static SelbeLix.Tests.VConnectApiHost;
using ResourceGroupData = SelbeLix.WAP.VConnect.Persistence.Sql.Data.ResourceGroups.ResourceGroupData;

namespace SelbeLix.Tests
{
    // The admin's deployment tracking and deployment requests (DeploymentsController on
    // AdminTenantCommonController) through Web API's pipeline; own database selbelix_test_vconnect_deployments_api.
    public class VConnectDeploymentsApiTests
    {
        /// <summary>
        /// Each test class names its own database, so these tests share no rows with the other API
        /// and engine tests.
        /// </summary>
        static readonly DatabaseSetting DbSetting = new DatabaseSetting("127.0.0.1", "selbelix_test_vconnect_deployments_api", "selbelix", "selbelix");

        /// <summary>
        /// The connected user carries the Admin role, and its address is what the approval test
        /// later finds as the owner of the deployment the admin started.
        /// </summary>
        static IDisposable UseDatabase() => VConnectApiHost.UseDatabase(DbSetting, new ConnectedUserInfo("admin@deployments.test", new[] { "Admin" }));

        // An action that answers nothing (204) succeeded.
        static void Done(HttpResponseMessage response) => Assert.True(response.IsSuccessStatusCode, response.Content?.ReadAsStringAsync().Result);

        // A deployment in the given state with one step in the given state.
        static long SeedDeployment(VConnectDataContext repo, string name, string resourceType, string resourceId, DeploymentStatus status, OperationExecutionStatus stepStatus)
        {
            // OwnerId reuses the subscription id that the approval test adds; resource and owner
            // fields are otherwise free text here.
            var deployment = repo.AddDeployment(new DeploymentData(new DeploymentInfo { DeploymentName = name, ResourceType = resourceType, ResourceId = resourceId, ResourceName = name, OwnerId = "sub-dep", OwnerEmailId = "tenant@deployments.test", Status = status, OperationTemplateJson = "{}" }));
            // Saved first so the database assigns DeploymentId before the step row below points at
            // it.
            repo.SaveChanges();
            // One step at Order 1 in the given state; cancel and retry change this step's
            // ExecutionStatus along with the deployment's Status, and the tests check both.
            repo.Operations.Add(new OperationData { DeploymentId = deployment.DeploymentId, OperationName = "Step", Order = 1, ExecutionStatus = stepStatus, CreatedOn = DateTime.UtcNow, StartTime = DateTime.UtcNow, CompletedTime = DateTime.UtcNow, LastOperationTime = DateTime.UtcNow });
            repo.SaveChanges();
            return deployment.DeploymentId;
        }

        [Fact]
        public void Deployments_ListedThenCancelled()
        {
            // Assert.Single on the listing below needs this seeded deployment to be the only one,
            // so the database must start with no deployments.
            var factory = VConnectTestDatabase.Create(DbSetting);
            long id;
            // The cast gives access to the DbSets and the AddDeployment helper that SeedDeployment
            // uses.
            using (var repo = (VConnectDataContext)factory.Create())
                id = SeedDeployment(repo, "web-deploy", DeploymentInfo.ResourceType_Custom, "", DeploymentStatus.Running, OperationExecutionStatus.Running);
            using (UseDatabase())
            using (var client = Client())
            {
                // GetAllDeployments answers a QueryResult page that Read deserializes; its items
                // hold the deployments.
                var listed = Read<QueryResult<DeploymentInfoOut>>(client.GetAsync("test/Deployments/GetAllDeployments").Result);
                Assert.Equal("web-deploy", Assert.Single(listed.items).Name);
                // The id goes in the query string and the body is empty; the action answers with
                // no content, so Done only checks for a 2xx status.
                Done(client.PostAsync("test/Deployments/CancelDeployment?id=" + id, null).Result);
            }
            using (var repo = (VConnectDataContext)factory.Create())
            {
                // Cancelling marks both the Running deployment and its Running step
                // CanceledByUser.
                Assert.Equal(DeploymentStatus.CanceledByUser, repo.Deployments.Single(d => d.DeploymentId == id).Status);
                Assert.Equal(OperationExecutionStatus.CanceledByUser, repo.Operations.Single(o => o.DeploymentId == id).ExecutionStatus);
            }
        }

        [Fact]
        public void Deployments_RetryOfAFailedVMDeploymentResetsItsStepAndVMConfig()
        {
            var factory = VConnectTestDatabase.Create(DbSetting);
            long id;
            int vmId;
            using (var repo = (VConnectDataContext)factory.Create())
            {
                // The VM row needs a ComputeInstanceId, so a size is added first and its generated
                // Id is used.
                var size = repo.AddComputeInstance(new ComputeInstanceInput { Name = "Small", Category = "General", CPUCores = 1, MemoryMB = 2048, IsEnabled = true });
                // A VM whose creation failed: desired Created, current Unknown, operation Failed,
                // which is the state a retry has to undo.
                var vm = new VMConfigData
                {
                    SubscriptionId = "sub-dep", VMName = "app01", ConnectionId = 1, ConnectionType = ConnectionTypeEnum.VCenter, ComputeInstanceId = size.Id,
                    CurrentState = ResourceConfigState.Unknown, DesiredState = ResourceConfigState.Created, OperationStatus = ResourceConfigOperationStatus.Failed,
                    CreateTime = DateTime.UtcNow, LastConfigUpdatedTime = DateTime.UtcNow, LastOperationTime = DateTime.UtcNow
                };
                repo.VMConfigDatas.Add(vm);
                // Saved here so vm.Id is known before it is written into the deployment's
                // ResourceId.
                repo.SaveChanges();
                vmId = vm.Id;
                // ResourceType_VM with ResourceId set to the VM id as text is what links the
                // deployment to this VMConfig row; deployment and step both start in Error.
                id = SeedDeployment(repo, "app01-deploy", DeploymentInfo.ResourceType_VM, vmId.ToString(), DeploymentStatus.Error, OperationExecutionStatus.Error);
            }
            using (UseDatabase())
            using (var client = Client())
                Done(client.PostAsync("test/Deployments/RetryDeployment?id=" + id, null).Result);
            using (var repo = (VConnectDataContext)factory.Create())
            {
                // Retry moves the deployment and its step from Error to Retry, and the VM from
                // Unknown/Failed to Configuring/Pending, so it is taken up again.
                Assert.Equal(DeploymentStatus.Retry, repo.Deployments.Single(d => d.DeploymentId == id).Status);
                Assert.Equal(OperationExecutionStatus.Retry, repo.Operations.Single(o => o.DeploymentId == id).ExecutionStatus);
                var vm = repo.VMConfigDatas.Single(v => v.Id == vmId);
                Assert.Equal(ResourceConfigState.Configuring, vm.CurrentState);
                Assert.Equal(ResourceConfigOperationStatus.Pending, vm.OperationStatus);
            }
        }

        [Fact]
        public void DeploymentRequests_OneApprovedAndDeployedIntoItsResourceGroup_OneDenied()
        {
            var factory = VConnectTestDatabase.Create(DbSetting);
            long approvedId, deniedId;
            using (var repo = (VConnectDataContext)factory.Create())
            {
                // The subscription that the group and both requests belong to; its AdminId is the
                // tenant who made the requests.
                repo.Subscriptions.Add(new SubscriptionData { SubscriptionId = "sub-dep", SubscriptionName = "Tenant", AdminId = "tenant@deployments.test", CreatedTime = DateTime.UtcNow, UpdatedTime = DateTime.UtcNow, QuotaUpdatedTime = DateTime.UtcNow, DeletedTime = DateTime.UtcNow });
                // An Available group; the approved deployment targets it and takes its name.
                var group = new ResourceGroupData { SubscriptionId = "sub-dep", Name = "rg-web", ProvisioningStatus = ResourceGroupProvisioningStatus.Available, CreatedTime = DateTime.UtcNow, LastUpdatedTime = DateTime.UtcNow };
                repo.ResourceGroups.Add(group);
                // Saved so group.Id exists for the requests' ResourceGroupId.
                repo.SaveChanges();
                // A minimal template with the name "web" and no resources, shared by both
                // requests.
                var template = "{\"Name\":\"web\",\"Resources\":[]}";
                // This request leaves Type unset and asks to deploy on approval; after approval
                // its Type reads DeploymentRequest, as checked below.
                var approved = new DeploymentRequestData { Name = "web", DeploymentTemplateJson = template, SubscriptionId = "sub-dep", ResourceGroupId = group.Id, IsAutoDeployOnApproval = true, CreatedBy = "tenant@deployments.test", CreatedDateTime = DateTime.UtcNow, Status = DeploymentRequestStatus.WaitingForApproval };
                var denied = new DeploymentRequestData { Name = "db", DeploymentTemplateJson = template, SubscriptionId = "sub-dep", ResourceGroupId = group.Id, Type = RequestType.DeploymentRequest, CreatedBy = "tenant@deployments.test", CreatedDateTime = DateTime.UtcNow, Status = DeploymentRequestStatus.WaitingForApproval };
                repo.DeploymentRequests.Add(approved);
                repo.DeploymentRequests.Add(denied);
                repo.SaveChanges();
                approvedId = approved.Id;
                deniedId = denied.Id;
            }
            using (UseDatabase())
            using (var client = Client())
            {
                // Here the request id is sent as the JSON body, not in the query string, and
                // approving answers the deployment it started.
                var deployment = Read<DeploymentInfoOut>(client.PostAsJsonAsync("test/Deployments/ApproveDeploymentRequest", approvedId).Result);
                // Name is the group name, a slash and the template name, "rg-web" + "/" + "web";
                // ResourceName is the group alone.
                Assert.Equal("rg-web/web", deployment.Name);
                Assert.Equal("rg-web", deployment.ResourceName);
                // Denying answers no content, so Done only checks the status.
                Done(client.PostAsJsonAsync("test/Deployments/DenyDeploymentRequest", deniedId).Result);
            }
            using (var repo = (VConnectDataContext)factory.Create())
            {
                var approved = repo.DeploymentRequests.Single(r => r.Id == approvedId);
                // Approval moves the request from WaitingForApproval to Deploying and sets its
                // DeploymentId to the new deployment.
                Assert.Equal(DeploymentRequestStatus.Deploying, approved.Status);
                Assert.Equal(RequestType.DeploymentRequest, approved.Type);
                var deployment = repo.Deployments.Single(d => d.DeploymentId == approved.DeploymentId);
                // The deployment is for the resource group, and its owner is the approving admin
                // from UseDatabase, not the tenant who asked.
                Assert.Equal(DeploymentInfo.ResourceType_ResourceGroup, deployment.ResourceType);
                Assert.Equal("admin@deployments.test", deployment.OwnerEmailId);
                // The denied request ends as Denied.
                Assert.Equal(DeploymentRequestStatus.Denied, repo.DeploymentRequests.Single(r => r.Id == deniedId).Status);
            }
        }
    }
}
