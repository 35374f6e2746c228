/*
 * Runs deployments on a vConnect database with the operations engine. The first test starts a
 * DeploymentService and lets it pick up two queued deployments. The other tests each store one
 * deployment built from an operation template and run it with VConnectTestDatabase.RunDeployment.
 * Every test seeds rows on its own data context, queues the deployment through
 * SqlOperationsRepository on the same factory, runs it, and then reads operation results or
 * changed rows back. The service request test writes its script to a temporary folder named in app
 * settings, and the disk test checks the raw usage rows that the usage step rewrites.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Migrations;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using SelbeLix.Infra.Operations.DeploymentService;
using SelbeLix.Operations.Common;
using SelbeLix.Operations.Persistence.Sql;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.Api.Data.Discovery;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM;
using SelbeLix.WAP.VConnect.Common;
using SelbeLix.WAP.VConnect.Common.Operations;
using SelbeLix.WAP.VConnect.Public.Contracts;
using Xunit;

namespace SelbeLix.Tests
{
    // vConnect's DeploymentService (the SelbeLix.Operations.* family, as vConnect's start builds it) on a
    // vConnect database on PostgreSQL, own database selbelix_test_vconnect_deployments.
    public class VConnectDeploymentServiceTests
    {
        static readonly DatabaseSetting DbSetting = new DatabaseSetting("127.0.0.1", "selbelix_test_vconnect_deployments", "selbelix", "selbelix");

        // The providers a template names, as the vConnect factory hands them out for the common ones.
        class CommonProviders : IOperationsProviderFactory
        {
            readonly VConnectRepositoryFactory _factory;
            public CommonProviders(VConnectRepositoryFactory factory) { _factory = factory; }
            public IOperationsProvider GetOperationProvider(string providerName) { return new CommonOperationsProvider(_factory); }
        }

        static VConnectRepositoryFactory Factory()
        {
            return VConnectTestDatabase.Create(DbSetting);
        }

        /// <summary>
        /// Builds a template from the given operation names, in order, all from
        /// CommonOperationsProvider with empty parameters. It stores the template as a Created
        /// deployment and returns the new deployment id.
        /// </summary>
        static long QueueDeployment(SqlOperationsRepository repository, params string[] operationNames)
        {
            var template = new OperationTemplate
            {
                Name = "DiscoveryStart",
                Operations = operationNames.Select(n => new OperationTemplateItem { Name = n, Provider = "CommonOperationsProvider", Params = new JsonParameters() }).ToList()
            };
            return repository.Add(new DeploymentInfo
            {
                DeploymentName = "discovery",
                OperationTemplateJson = template.ToString(),
                Status = DeploymentStatus.Created,
                InputParameters = new JsonParameters { { "DiscoveryJobId", "1" } },
                CreatedOn = DateTime.UtcNow,
                StartTime = DateTime.UtcNow,
                CompletedTime = DateTime.UtcNow
            }).DeploymentId;
        }

        [Fact]
        public void DeploymentService_RunsQueuedVConnectDeployments()
        {
            var factory = Factory();
            using (var repo = (VConnectDataContext)factory.Create())
            {
                repo.DiscoveryJobs.Add(new DiscoveryJobData { CreatedDate = DateTime.UtcNow, SubmittedByUser = "admin", Messages = "queued" });
                repo.SaveChanges();
            }
            var repository = new SqlOperationsRepository(factory);
            var good = QueueDeployment(repository, "UpdateDiscoveryJobStartOp");
            var bad = QueueDeployment(repository, "NoSuchOp", "UpdateDiscoveryJobStartOp");

            // One-second intervals let the service pick up new deployments and check running
            // operations quickly.
            var settings = new DeploymentOperationsSettings { NewDeploymentsCheckIntervalSeconds = 1, OperationAsyncCheckWaitTimeSeconds = 1, OperationExectionTimeoutHours = 1 };
            var service = new DeploymentService("agent1", repository, new CommonProviders(factory), settings, 2);
            // Initialize runs before Start.
            service.Initialize();
            service.Start();
            try
            {
                var watch = Stopwatch.StartNew();
                // Waits up to 60 seconds, polling every 500 ms, until both deployments have a
                // status at or past Error.
                while (watch.Elapsed < TimeSpan.FromSeconds(60) && new[] { good, bad }.Any(id => repository.GetDeployment(id).Status < DeploymentStatus.Error))
                {
                    Thread.Sleep(500);
                }
                // Health is read while the service is still running.
                Assert.Equal(AgentHealthStatus.Healthy, service.GetHealth().HealthStatus);
            }
            finally
            {
                // Stop runs in finally, so the service is stopped even when the wait or the health
                // check throws.
                service.Stop();
            }

            var goodDeployment = repository.GetDeployment(good);
            Assert.True(goodDeployment.Status == DeploymentStatus.Completed, goodDeployment.Message + goodDeployment.Exception);
            // The good deployment has exactly one operation, and that operation completed with
            // success.
            var goodOp = Assert.Single(repository.GetDeploymentOperations(good));
            Assert.Equal(OperationResultStatus.CompletedWithSuccess, goodOp.ResultStatus);

            // The first operation fails, so the second never runs and the deployment ends failed.
            Assert.Equal(DeploymentStatus.Failed, repository.GetDeployment(bad).Status);
            var badOps = repository.GetDeploymentOperations(bad).OrderBy(o => o.Order).ToList();
            // NoSuchOp names no operation of the provider, so the first operation ends in Error
            // and the second stays Queued.
            Assert.Equal(OperationExecutionStatus.Error, badOps[0].ExecutionStatus);
            Assert.Equal(OperationExecutionStatus.Queued, badOps[1].ExecutionStatus);

            using (var repo = (VConnectDataContext)factory.Create())
            {
                // UpdateDiscoveryJobStartOp set the start date of the single seeded discovery job.
                Assert.NotNull(repo.DiscoveryJobs.Single().StartDate);
            }
        }

        // A tenant's service request on a custom connection, its step as CreateServiceRequest (TenantController.ServiceRequests) builds
        // it and its deployment as the approval (AdminTenantCommonController.ApprovedDeployments) makes it: ResourceCommandScriptOp, found by
        // its type name, hands the command's script file with the command's values to PowerShell, the secure value
        // unprotected; the script's result object becomes the step's result.
        [Fact]
        public void ServiceRequestDeployment_HandsTheCommandsScriptWithItsValuesToPowerShell()
        {
            var factory = Factory();
            // A unique folder under the temp path, so separate runs never share script files.
            var scripts = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(scripts);
            // The script returns an object with IsSuccess, Message, MessageDetails and
            // DetailsJson. Its Message is built from the Size and Token values and becomes the
            // operation's ResultMessage.
            File.WriteAllText(Path.Combine(scripts, "bucket.ps1"), "[pscustomobject]@{ IsSuccess = $true; Message = 'Bucket ' + @(Size) + ' for ' + @(Token); MessageDetails = 'made'; DetailsJson = '{}' }");
            long deploymentId;
            using (var repo = (VConnectDataContext)factory.Create())
            {
                // ScriptsFolder points at the temporary folder, which is where the step's relative
                // path bucket.ps1 is found.
                repo.AddOrUpdateAppSetting("AdditionalSettings", "ScriptsFolder", scripts, false);
                var connection = new PlatformConnectionData { ConnectionName = "xaas", ConnectionType = ConnectionTypeEnum.Custom, CreatedTime = DateTime.UtcNow, LastUpdatedTime = DateTime.UtcNow };
                repo.PlatformConnections.Add(connection);
                repo.SaveChanges();
                var values = new ParameterValues();
                values.Values.Add(new SelbeLix.WAP.Common.ParamVal("Size", "XL", Parameter.StringType));
                // Token is stored protected under the resource-commands purpose and typed as a
                // secure string. The script log below shows it was passed unprotected.
                values.Values.Add(new SelbeLix.WAP.Common.ParamVal("Token", DataProtector.Protect("t0ken", VConnectConstants.ProtectPurpose.ResourceCommandsProtectKey), Parameter.SecureStringType));
                // The step gets a single attempt; its name and provider are the resource command
                // ones from PersistenceConstants.
                var step = new OperationTemplateItem { Name = PersistenceConstants.INVOKE_RESOURCE_COMMAND_OPERATION, MaxRetryAttempts = 1, Type = OperationTemplateItemType.ApiCall, Provider = PersistenceConstants.RESOURCE_COMMAND_PROVIDER_NAME };
                step.Params.AddOrUpdate(PersistenceConstants.SUBSCRIPTION_ID_PARAM_NAME, "sub-svc");
                step.Params.AddOrUpdate(PersistenceConstants.CONNECTION_ID_PARAM_NAME, connection.ConnectionId.ToString());
                step.Params.AddOrUpdate(PersistenceConstants.CONNECTION_TYPE_PARAM_NAME, "Custom");
                step.Params.AddOrUpdate(PersistenceConstants.COMMAND_SCRIPT_PATH_PARAM_NAME, "bucket.ps1");
                // The request template lists the single step together with the values.
                var request = new BaseConnectionOperationTemplate("sub-svc", "tenant@example.test", connection.ConnectionId, "Custom", "bucket", new[] { step }, values, true, null, "");
                // The deployment template is built from the request's string form, and
                // GetDeploymentData gives the row that the repository stores.
                var deployment = new BaseConnectionOperationTemplate(request.ToString(), "tenant@example.test", "sub-svc", connection.ConnectionId, "Custom", 1, values, true);
                deploymentId = new SqlOperationsRepository(factory).Add(deployment.GetDeploymentData()).DeploymentId;
            }
            // ScriptLog is shared, so its count is taken here and only the entries added after it
            // are read.
            var logged = System.Management.Automation.ScriptLog.Entries.Count;

            VConnectTestDatabase.RunDeployment(factory, deploymentId);

            // The message shows that the Size value and the unprotected Token value both reached
            // the script.
            Assert.Equal("Bucket XL for t0ken", new SqlOperationsRepository(factory).GetDeploymentOperations(deploymentId).Single().ResultMessage);
            var script = string.Join("\n", System.Management.Automation.ScriptLog.Entries.Skip(logged));
            // Plain values are passed in a $param table, while the secure value is set as a
            // variable.
            Assert.Contains("$param[\"Size\"]='XL'", script);
            Assert.Contains("set-variable -Name Token -Value t0ken", script);
            Directory.Delete(scripts, true);
        }

        // A vCenter VM's "Add Disk" command run as an operation template (VSphereConnectionProvider's
        // ExecuteVMCustomCommandAsOperationTemplate): its raw-usage step, UpdateRawUsagesOp, closes the VM's open usage row
        // and opens one with the added disk. The script step before it runs the command's own script (AddDisk.ps1, which an
        // admin adds, on PowerCLI), so the step is queued alone.
        [Fact]
        public void DiskCommandDeployment_RawUsageStepAddsTheNewDiskToTheVMsUsage()
        {
            var factory = Factory();
            long deploymentId;
            int vmId;
            using (var repo = (VConnectDataContext)factory.Create())
            {
                var size = repo.AddComputeInstance(new ComputeInstanceInput { Name = "Medium", Category = "General", CPUCores = 2, MemoryMB = 4096, IsEnabled = true });
                // The VM config is created through AddVMConfig so its id can be given to the usage
                // step.
                vmId = repo.AddVMConfig("sub-disk", new CreateVMConfigInput { VMName = "vm-disk", ComputeInstanceId = size.Id, ConnectionId = 1, ConnectionType = ConnectionTypeEnum.VSphere, TemplateParamValues = new ParameterValues() }, null, "admin").Id;
                var command = new ResourceCommandData { DisplayName = VConnectConstants.VMDiskOperation.AddDisk, ScriptPath = "AddDisk.ps1", ConnectionId = 1, ConnectionType = ConnectionTypeEnum.VSphere };
                repo.ResourceCommands.Add(command);
                // This is the VM's only open usage row, with 500 MB of disk, 1 compute core and no
                // end time.
                repo.RawUsages.Add(new RawUsageData { VMConfigId = vmId, ComputeInstanceName = "Medium", ComputeCores = 1, AllocatedCPUCores = 2, AllocatedMemoryMB = 4096, DiskSizeMB = 500, UsageStartTime = DateTime.UtcNow.AddHours(-1), UsageEndTime = null });
                repo.SaveChanges();
                var values = new ParameterValues();
                // SizeInGB is the command value that the usage step reads for the added disk.
                values.Values.Add(new SelbeLix.WAP.Common.ParamVal("SizeInGB", "20", Parameter.StringType));
                // Only the raw-usage step is in the template, carrying the subscription,
                // connection and VM it updates.
                var step = new OperationTemplateItem { Name = "UpdateRawUsagesOp", MaxRetryAttempts = 1, Type = OperationTemplateItemType.OperationTemplateParam, Provider = "VConnectOperationsProvider" };
                step.Params.AddOrUpdate("SubscriptionId", "sub-disk");
                step.Params.AddOrUpdate("PlatformConnectionId", "1");
                step.Params.AddOrUpdate("VMConfigId", vmId.ToString());
                // The template carries the command's name, the VM, the command id, the values and
                // the single step.
                var template = new VCenterCustomCommandOperationTemplate("sub-disk", "admin", 1, "VSphere", command.DisplayName, "vm-disk", vmId, command.CommandId, values, true, new[] { step }, null, "AddDisk.ps1", null, null, null, null);
                deploymentId = new SqlOperationsRepository(factory).Add(template.GetDeploymentData()).DeploymentId;
            }

            VConnectTestDatabase.RunDeployment(factory, deploymentId);

            using (var repo = (VConnectDataContext)factory.Create())
            {
                // Ordered by Id, so the seeded row comes first and the row the step opened comes
                // second.
                var usages = repo.RawUsages.Where(u => u.VMConfigId == vmId).OrderBy(u => u.Id).ToList();
                // The step closes the old row and leaves the new one open.
                Assert.NotNull(usages[0].UsageEndTime);
                Assert.Null(usages[1].UsageEndTime);
                // The 20 GB disk adds 20 × 1024 = 20480 MB to the old 500 MB, giving 20980 MB.
                Assert.Equal(500 + 20 * 1024, usages[1].DiskSizeMB);
                // A disk leaves the VM's size as it is: the new row keeps the open row's compute cores (counted in units of
                // the smallest RealTimeCI when the VM was made: 1 for this 2-core size), not the size's own core count.
                Assert.Equal(1, usages[1].ComputeCores);
            }
        }
    }
}
