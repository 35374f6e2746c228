/*
 * Tests that retrying a service-request deployment also retries the VM deployment named by its
 * failed step, and that when a batch save of VM or network deployments fails, every config made in
 * that batch is left in the Error state. Each test calls VConnectTestDatabase.Create on the same
 * database setting and seeds rows through VConnectDataContext. It then runs the code under test,
 * either over HTTP through VConnectApiHost's Client or directly through the deployment creators.
 * Finally it opens a new context to read the stored state. Seed and Deployment build the
 * deployment rows the tests need.
 */
using System;
using System.Configuration;
using System.Data.Entity.Validation;
using System.Linq;
using System.Net.Http;
using System.Threading;
using SelbeLix.Operations.Common;
using SelbeLix.Operations.Persistence.Sql;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.Api.Service;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM;
using SelbeLix.WAP.VConnect.Common.Operations;
using SelbeLix.WAP.VConnect.Common.Service;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.Authoring;
using SelbeLix.WAP.VConnect.DataContracts.Roles;
using SelbeLix.WAP.VConnect.Persistence.Sql.Data.ResourceGroups;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using Xunit;
using static SelbeLix.Tests.VConnectApiHost;
using Ops = SelbeLix.Infra.Operations.Common;

namespace SelbeLix.Tests
{
    // Faults that earlier sessions noticed, each shown through the job it broke; own database
    // selbelix_test_vconnect_mends.
    public class VConnectMendsTests
    {
        /// <summary>
        /// Host, database name, user and password shared by all three tests in this class.
        /// </summary>
        static readonly DatabaseSetting DbSetting = new DatabaseSetting("127.0.0.1", "selbelix_test_vconnect_mends", "selbelix", "selbelix");

        [Fact]
        public void Retry_OfAServiceRequestDeploymentRetriesItsFailedVMDeployment()
        {
            var factory = VConnectTestDatabase.Create(DbSetting);
            // Declared outside the using block so the ids are still in scope for the HTTP call and
            // the checks after the seeding context is disposed.
            long parentId, childId;
            int vmId;
            using (var repo = (VConnectDataContext)factory.Create())
            {
                // The VM config refers to a compute size by ComputeInstanceId, so one size is
                // stored first.
                var size = repo.AddComputeInstance(new ComputeInstanceInput { Name = "Small", Category = "General", CPUCores = 1, MemoryMB = 2048, IsEnabled = true });
                // A VM whose last operation failed and whose current state is Unknown; the retry
                // is expected to move CurrentState to Configuring.
                var vm = new VMConfigData { SubscriptionId = "sub-mend", VMName = "db01", ConnectionId = 1, ConnectionType = ConnectionTypeEnum.VCenter, ComputeInstanceId = size.Id, CurrentState = ResourceConfigState.Unknown, DesiredState = ResourceConfigState.Created, OperationStatus = ResourceConfigOperationStatus.Failed, CreateTime = DateTime.UtcNow, LastConfigUpdatedTime = DateTime.UtcNow, LastOperationTime = DateTime.UtcNow };
                repo.VMConfigDatas.Add(vm);
                repo.SaveChanges();
                // Read only after SaveChanges, once Entity Framework has filled in the generated
                // key.
                vmId = vm.Id;
                // The child is a VM deployment whose ResourceId is the VM config id as a string,
                // with no async state on its step.
                childId = Seed(repo, "db01-deploy", DeploymentInfo.ResourceType_VM, vmId.ToString(), null);
                // The service request's failed step names the VM deployment it started.
                parentId = Seed(repo, "request-deploy", OperationConstants.ServiceRequestResourceType, "", "{\"RoleVmInstanceDeployments\":[{\"DeploymentId\":" + childId + ",\"VmConfigId\":" + vmId + ",\"VmName\":\"db01\"}]}");
            }
            // Both the database scope and the Admin user stay open while the client sends its
            // request.
            using (UseDatabase(DbSetting, new ConnectedUserInfo("admin@mends.test", new[] { "Admin" })))
            using (var client = Client())
            {
                // The deployment id goes in the query string and the POST has no body.
                var response = client.PostAsync("test/Deployments/RetryDeployment?id=" + parentId, null).Result;
                // If the call fails, the response body becomes the assertion message.
                Assert.True(response.IsSuccessStatusCode, response.Content?.ReadAsStringAsync().Result);
            }
            using (var repo = (VConnectDataContext)factory.Create())
            {
                // The parent, the child it names, the child's step and the VM config all have to
                // show the retry, not just the deployment that was posted.
                Assert.Equal(DeploymentStatus.Retry, repo.Deployments.Single(d => d.DeploymentId == parentId).Status);
                Assert.Equal(DeploymentStatus.Retry, repo.Deployments.Single(d => d.DeploymentId == childId).Status);
                Assert.Equal(OperationExecutionStatus.Retry, repo.Operations.Single(o => o.DeploymentId == childId).ExecutionStatus);
                Assert.Equal(ResourceConfigState.Configuring, repo.VMConfigDatas.Single(v => v.Id == vmId).CurrentState);
            }
        }

        [Fact]
        public void CreateVmDeployments_AFailedSaveMarksEveryVMConfigFailed()
        {
            var factory = VConnectTestDatabase.Create(DbSetting);
            int sizeId;
            // Only the size id is kept, because the VM inputs below need it.
            using (var repo = (VConnectDataContext)factory.Create())
                sizeId = repo.AddComputeInstance(new ComputeInstanceInput { Name = "Small", Category = "General", CPUCores = 1, MemoryMB = 2048, IsEnabled = true }).Id;
            // The second VM's deployment name is too long to store, so the batch save fails.
            var inputs = new[] { "web01", new string('w', 120) }.Select(n => new CreateVMConfigInput { VMName = n, ConnectionId = 1, ConnectionType = ConnectionTypeEnum.VCenter, ComputeInstanceId = sizeId }).ToList();
            // The first delegate stores each VM config through AddVMConfig. The second queues one
            // deployment per config, named "Deploy of <name>-<id>", so the 120-character name
            // produces a deployment name that is too long.
            var param = new CreateVmDeploymentsParams("sub-batch", "tenant@mends.test", inputs, (context, sub, input, user) => context.AddVMConfig(sub, input, null, user),
                (user, vm, dir, isJson, context, ops) => ops.Deployments.Add(Deployment("Deploy of " + vm.VMName + "-" + vm.Id, vm.Id.ToString(), vm.VMName)));

            // Entity Framework's validation exception has to reach the caller instead of being
            // swallowed by CreateVmDeployments.
            Assert.Throws<DbEntityValidationException>(() => new VmDeploymentsCreator().CreateVmDeployments(factory, param));
            // Both configs are expected in Error, including web01, whose own deployment would have
            // been valid.
            using (var repo = (VConnectDataContext)factory.Create())
                Assert.Equal(new[] { ResourceConfigState.Error, ResourceConfigState.Error }, repo.VMConfigDatas.Where(v => v.SubscriptionId == "sub-batch").Select(v => v.CurrentState).ToArray());
        }

        [Fact]
        public void CreateNetworkDeployments_AFailedSaveMarksEveryNetworkConfigFailed()
        {
            var factory = VConnectTestDatabase.Create(DbSetting);
            using (var repo = (VConnectDataContext)factory.Create())
            {
                // The networks' subscription, with every time field filled in.
                repo.Subscriptions.Add(new SubscriptionData { SubscriptionId = "sub-net", SubscriptionName = "Net", CreatedTime = DateTime.UtcNow, UpdatedTime = DateTime.UtcNow, QuotaUpdatedTime = DateTime.UtcNow, DeletedTime = DateTime.UtcNow });
                // The resource group that each NetworkInput names through ResourceGroupName.
                repo.ResourceGroups.Add(new ResourceGroupData { SubscriptionId = "sub-net", Name = "rg", CreatedTime = DateTime.UtcNow, LastUpdatedTime = DateTime.UtcNow });
                repo.SaveChanges();
            }
            // The configs are made as the vCenter provider makes them; the second network's deployment
            // name is too long to store, so the batch save fails.
            var inputs = new[] { "net01", new string('n', 100) }.Select(n => new NetworkInput { NetworkName = n, DisplayName = n, ConnectionId = 1, ConnectionType = ConnectionTypeEnum.VCenter, ResourceGroupName = "rg", IsCreateMode = true, CreatedOrUpdatedBy = "tenant@mends.test" }).ToList();
            var param = new CreateNetworkDeploymentParams("sub-net", "tenant@mends.test", inputs, 0, new VirtualMachinesService(factory, false).CreateResourceConfig,
                (user, config, dir, isJson, ops, networkTemplateId, resourceTemplateId, resourceTemplate, templateDef) => ops.Deployments.Add(Deployment("Network " + config.ResourceName + " (Config Id : " + config.Id + ") of " + user, config.Id.ToString(), config.ResourceName)));

            // As in the VM case, the failed batch save has to surface as the validation exception.
            Assert.Throws<DbEntityValidationException>(() => new NetworkDeploymentsCreator().CreateNetworkDeployments(factory, param));
            // Network configs are stored as ResourceConfigs rows, not VMConfigDatas, and both must
            // read Error.
            using (var repo = (VConnectDataContext)factory.Create())
                Assert.Equal(new[] { ResourceConfigState.Error, ResourceConfigState.Error }, repo.ResourceConfigs.Where(c => c.SubscriptionId == "sub-net").Select(c => c.CurrentState).ToArray());
        }

        /// <summary>
        /// Used by both batch tests. Whatever the caller, it fills in the VM resource type, the
        /// sub-batch owner and an empty JSON template.
        /// </summary>
        static DeploymentData Deployment(string name, string resourceId, string resourceName)
        {
            return new DeploymentData(new DeploymentInfo { DeploymentName = name, ResourceType = DeploymentInfo.ResourceType_VM, ResourceId = resourceId, ResourceName = resourceName, OwnerId = "sub-batch", OwnerEmailId = "tenant@mends.test", OperationTemplateJson = "{}" });
        }

        // A failed deployment with one failed step.
        static long Seed(VConnectDataContext repo, string name, string resourceType, string resourceId, string asyncState)
        {
            // The deployment is stored with status Error, as the retry endpoint's starting state.
            var deployment = repo.AddDeployment(new DeploymentData(new DeploymentInfo { DeploymentName = name, ResourceType = resourceType, ResourceId = resourceId, ResourceName = name, OwnerId = "sub-mend", OwnerEmailId = "tenant@mends.test", Status = DeploymentStatus.Error, OperationTemplateJson = "{}" }));
            // Saved first so that DeploymentId is assigned before the step row refers to it.
            repo.SaveChanges();
            // AsyncState carries the JSON that links a service request's step to the child
            // deployment, and is null for a plain VM step.
            repo.Operations.Add(new OperationData { DeploymentId = deployment.DeploymentId, OperationName = "Step", Order = 1, ExecutionStatus = OperationExecutionStatus.Error, AsyncState = asyncState, CreatedOn = DateTime.UtcNow, StartTime = DateTime.UtcNow, CompletedTime = DateTime.UtcNow, LastOperationTime = DateTime.UtcNow });
            repo.SaveChanges();
            return deployment.DeploymentId;
        }
    }
}
