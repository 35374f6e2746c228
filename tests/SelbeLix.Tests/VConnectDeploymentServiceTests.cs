using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Migrations;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using SelbeLix.Infra.Operations.DeploymentService;
using SelbeLix.Operations.Common;
using SelbeLix.Operations.Persistence.Sql;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.Data.Discovery;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.Common;
using SelbeLix.WAP.VConnect.Common.Operations;
using Xunit;

namespace SelbeLix.Tests
{
    // vConnect's DeploymentService (the SelbeLix.Operations.* family, as 064's start builds it) on a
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
            var factory = VConnectTestDatabase.Create(DbSetting);
            return factory;
        }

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

            var settings = new DeploymentOperationsSettings { NewDeploymentsCheckIntervalSeconds = 1, OperationAsyncCheckWaitTimeSeconds = 1, OperationExectionTimeoutHours = 1 };
            var service = new DeploymentService("agent1", repository, new CommonProviders(factory), settings, 2);
            service.Initialize();
            service.Start();
            try
            {
                var watch = Stopwatch.StartNew();
                while (watch.Elapsed < TimeSpan.FromSeconds(60) && new[] { good, bad }.Any(id => repository.GetDeployment(id).Status < DeploymentStatus.Error))
                {
                    Thread.Sleep(500);
                }
                Assert.Equal(AgentHealthStatus.Healthy, service.GetHealth().HealthStatus);
            }
            finally
            {
                service.Stop();
            }

            var goodDeployment = repository.GetDeployment(good);
            Assert.True(goodDeployment.Status == DeploymentStatus.Completed, goodDeployment.Message + goodDeployment.Exception);
            var goodOp = Assert.Single(repository.GetDeploymentOperations(good));
            Assert.Equal(OperationResultStatus.CompletedWithSuccess, goodOp.ResultStatus);

            // The first operation fails, so the second never runs and the deployment ends failed.
            Assert.Equal(DeploymentStatus.Failed, repository.GetDeployment(bad).Status);
            var badOps = repository.GetDeploymentOperations(bad).OrderBy(o => o.Order).ToList();
            Assert.Equal(OperationExecutionStatus.Error, badOps[0].ExecutionStatus);
            Assert.Equal(OperationExecutionStatus.Queued, badOps[1].ExecutionStatus);

            using (var repo = (VConnectDataContext)factory.Create())
            {
                Assert.NotNull(repo.DiscoveryJobs.Single().StartDate);
            }
        }
    }
}
