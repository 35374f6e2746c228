/*
 * Exercises vConnect's scheduled tasks and the web app's start and end on this class's own
 * database. The expiry tests seed subscriptions with warning days and VMs with an expiry date held
 * as a custom property. They run VMExpiryAndDecommissionScheduledTask and read queued mails and
 * flags back through fresh contexts, so each check sees what the task committed. The start tests
 * call OnApplicationStart and always call OnApplicationEnd in finally, so the started services
 * stop even when an assertion fails.
 */
using System;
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
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.Api.Data.Discovery;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.Api.Service.Email;
using SelbeLix.WAP.VConnect.Api.Tasks;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM;
using SelbeLix.WAP.VConnect.Common;
using SelbeLix.WAP.VConnect.Persistence.Sql.Repositories;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using SmtpServer;
using Xunit;

namespace SelbeLix.Tests
{
    // vConnect scheduled tasks and the web app's start on a vConnect database on
    // PostgreSQL, own database selbelix_test_vconnect_tasks.
    public class VConnectTasksTests
    {
        static readonly DatabaseSetting DbSetting = new DatabaseSetting("127.0.0.1", "selbelix_test_vconnect_tasks", "selbelix", "selbelix");

        static VConnectRepositoryFactory Factory()
        {
            return VConnectTestDatabase.Create(DbSetting);
        }

        /// <summary>
        /// Writes the mail settings the e-mail code reads, all in one group; only the password is
        /// written with the last flag set to true.
        /// </summary>
        static void SetSmtp(VConnectDataContext repo, int port)
        {
            var group = "MailNotificationSettingsGroup";
            repo.AddOrUpdateAppSetting(group, "SMTPHost", "127.0.0.1", false);
            repo.AddOrUpdateAppSetting(group, "SMTPPort", port.ToString(), false);
            repo.AddOrUpdateAppSetting(group, "SMTPUserId", "vconnect@example.test", false);
            repo.AddOrUpdateAppSetting(group, "SMTPPassword", "secret", true);
        }

        [Fact]
        public void VMExpiry_WarnsThenExpiresThenDecommissionsTheVM()
        {
            var factory = Factory();
            int vmId;
            using (var repo = (VConnectDataContext)factory.Create())
            {
                // This test checks mails in the dispatch queue, not on a server.
                SetSmtp(repo, 2525);
                // Only the expiry feature is on at first; decommission is switched on before the
                // third run.
                repo.AddOrUpdateAppSetting(VConnectDataContext.MiscSettingsGroupName, VConnectDataContext.IsShowVMExpiryFeatureSettings, "true", false);
                var subscription = new SubscriptionData { SubscriptionId = "sub-exp", SubscriptionName = "Exp", AdminId = "admin@example.test", CreatedTime = DateTime.UtcNow, UpdatedTime = DateTime.UtcNow, QuotaUpdatedTime = DateTime.UtcNow, DeletedTime = DateTime.UtcNow };
                // A 3-day warning window; the VM expires in 2 days, inside it, so the first run
                // sends warning 1.
                subscription.SetCustomProperty("VMExpiryWarningNotification1Days", "3");
                // Zero grace days, so once decommission is enabled an expired VM is deleted on the
                // next run.
                subscription.SetCustomProperty("VMDecommissionDays", "0");
                repo.Subscriptions.Add(subscription);
                var connection = new PlatformConnectionData { ConnectionName = "vc-exp", ConnectionType = ConnectionTypeEnum.VCenter, CreatedTime = DateTime.UtcNow, LastUpdatedTime = DateTime.UtcNow };
                connection.SetCustomProperty("HostServerUrl", "https://127.0.0.1:18444/sdk");
                repo.PlatformConnections.Add(connection);
                repo.SaveChanges();
                var size = repo.AddComputeInstance(new ComputeInstanceInput { Name = "Small", Category = "General", CPUCores = 1, MemoryMB = 1024, IsEnabled = true });
                // AddVMConfig creates the record, then its state is forced to Created so the task
                // treats it as an existing VM.
                var vm = (VMConfigData)repo.AddVMConfig("sub-exp", new CreateVMConfigInput { VMName = "vm-exp", ComputeInstanceId = size.Id, ConnectionId = connection.ConnectionId, ConnectionType = ConnectionTypeEnum.VCenter, TemplateParamValues = new ParameterValues() }, null, "admin");
                vm.CurrentState = ResourceConfigState.Created;
                // The "s" format gives a sortable date-time string, here two days ahead.
                vm.SetCustomProperty("VMExpiryDate", DateTime.UtcNow.AddDays(2).ToString("s"));
                repo.SaveChanges();
                vmId = vm.Id;
            }
            var task = new VMExpiryAndDecommissionScheduledTask(factory);
            // Each run appends one mail, so the highest Id is the mail that run queued; Last
            // throws if the queue is empty.
            Func<string> lastMail = () => { using (var repo = (VConnectDataContext)factory.Create()) return new EmailDispatcherRepository(repo).GetItemsToDispatchFromEmailQueue().OrderBy(m => m.Id).Last().Subject; };
            Func<string> lastBody = () => { using (var repo = (VConnectDataContext)factory.Create()) return new EmailDispatcherRepository(repo).GetItemsToDispatchFromEmailQueue().OrderBy(m => m.Id).Last().EmailBody; };
            // Reads a VM custom property through a new context, so it reflects the task's
            // committed changes.
            Func<string, string> flag = name => { using (var repo = (VConnectDataContext)factory.Create()) return repo.VMConfigDatas.Single(v => v.Id == vmId).GetCustomProperty(name); };

            // Two days before expiry: the first warning.
            task.DoProcess();
            // The subject, the flag and the body text together confirm that warning 1 was queued
            // and recorded.
            Assert.Equal("VM Expiry Warning", lastMail());
            Assert.Equal("true", flag("IsVMExpiryWarning1Sent"));
            Assert.Contains("VM vm-exp expires soon", lastBody());

            // Past the expiry date: the expiry mail (the power-off acts only on VMs of connection type Unknown).
            using (var repo = (VConnectDataContext)factory.Create())
            {
                // One hour in the past, so the next run treats the VM as expired.
                repo.VMConfigDatas.Single(v => v.Id == vmId).SetCustomProperty("VMExpiryDate", DateTime.UtcNow.AddHours(-1).ToString("s"));
                repo.SaveChanges();
            }
            task.DoProcess();
            // The expiry mail is queued and the IsVMExpired flag is set.
            Assert.Equal("VM Expired", lastMail());
            Assert.Equal("true", flag("IsVMExpired"));

            // With decommission on and no grace days the expired VM is deleted.
            using (var repo = (VConnectDataContext)factory.Create())
                repo.AddOrUpdateAppSetting(VConnectDataContext.MiscSettingsGroupName, VConnectDataContext.IsShowVMDecommissionFeatureSettings, "true", false);
            // With decommission on and 0 grace days, this run deletes the expired VM.
            task.DoProcess();
            // The decommission mail is queued, and the VM's state below must be Deleted.
            Assert.Equal("VM Decommissioned", lastMail());
            using (var repo = (VConnectDataContext)factory.Create())
                Assert.Equal(ResourceConfigState.Deleted, repo.VMConfigDatas.Single(v => v.Id == vmId).CurrentState);
        }

        [Fact]
        public void VMExpiry_AVMThatFailsDoesNotStopTheNextOnes()
        {
            var factory = Factory();
            using (var repo = (VConnectDataContext)factory.Create())
            {
                // No SMTP settings are written here; only expiry is switched on.
                repo.AddOrUpdateAppSetting(VConnectDataContext.MiscSettingsGroupName, VConnectDataContext.IsShowVMExpiryFeatureSettings, "true", false);
                var subscription = new SubscriptionData { SubscriptionId = "sub-exp2", SubscriptionName = "Exp2", AdminId = "admin@example.test", CreatedTime = DateTime.UtcNow, UpdatedTime = DateTime.UtcNow, QuotaUpdatedTime = DateTime.UtcNow, DeletedTime = DateTime.UtcNow };
                subscription.SetCustomProperty("VMExpiryWarningNotification1Days", "3");
                repo.Subscriptions.Add(subscription);
                repo.SaveChanges();
                var size = repo.AddComputeInstance(new ComputeInstanceInput { Name = "Small", Category = "General", CPUCores = 1, MemoryMB = 1024, IsEnabled = true });
                // The first VM's expiry date can't be read; the second one expires in two days.
                foreach (var vmExpiry in new[] { Tuple.Create("vm-bad", "not a date"), Tuple.Create("vm-good", DateTime.UtcNow.AddDays(2).ToString("s")) })
                {
                    // These VMs get no ConnectionId, unlike the first test.
                    var vm = (VMConfigData)repo.AddVMConfig("sub-exp2", new CreateVMConfigInput { VMName = vmExpiry.Item1, ComputeInstanceId = size.Id, ConnectionType = ConnectionTypeEnum.VCenter, TemplateParamValues = new ParameterValues() }, null, "admin");
                    vm.CurrentState = ResourceConfigState.Created;
                    // "not a date" cannot be read as a date, while vm-good expires in two days,
                    // inside the 3-day window.
                    vm.SetCustomProperty("VMExpiryDate", vmExpiry.Item2);
                    repo.SaveChanges();
                }
            }

            // A single run covers both VMs.
            new VMExpiryAndDecommissionScheduledTask(factory).DoProcess();

            // vm-good still gets its warning in the same run as vm-bad's unreadable date.
            using (var repo = (VConnectDataContext)factory.Create())
                Assert.Equal("true", repo.VMConfigDatas.Single(v => v.VMName == "vm-good").GetCustomProperty("IsVMExpiryWarning1Sent"));
        }

        [Fact]
        public void OnApplicationStart_StartsTheDeploymentServiceAndTheScheduledTasks()
        {
            var factory = Factory();
            // The SMTP server object records received mails and is disposed after the test.
            using (var smtp = new SmtpStandIn())
            {
                long deploymentId;
                using (var repo = (VConnectDataContext)factory.Create())
                {
                    // Points the mail settings at the port the SMTP server listens on.
                    SetSmtp(repo, smtp.Port);
                    // Queues one mail before start; the dispatcher's first run should send it.
                    EmailHelper.SendEmail(repo, "tenant@example.test", "Started", "<p>hello</p>");
                    // The job's id must match the "1" passed as DiscoveryJobId below, which holds
                    // for the first job in this database.
                    repo.DiscoveryJobs.Add(new DiscoveryJobData { CreatedDate = DateTime.UtcNow, SubmittedByUser = "admin", Messages = "queued" });
                    repo.SaveChanges();
                    // A one-step template that runs UpdateDiscoveryJobStartOp through
                    // VConnectOperationsProvider.
                    var template = new OperationTemplate { Name = "DiscoveryStart", Operations = new[] { new OperationTemplateItem { Name = "UpdateDiscoveryJobStartOp", Provider = "VConnectOperationsProvider", Params = new JsonParameters() } }.ToList() };
                    // Status Created queues the deployment for the deployment service started
                    // below.
                    deploymentId = new SqlOperationsRepository(factory).Add(new DeploymentInfo { DeploymentName = "discovery", OperationTemplateJson = template.ToString(), Status = DeploymentStatus.Created, InputParameters = new JsonParameters { { "DiscoveryJobId", "1" } }, CreatedOn = DateTime.UtcNow, StartTime = DateTime.UtcNow, CompletedTime = DateTime.UtcNow }).DeploymentId;
                }

                // Starts the deployment service and the scheduled tasks on this factory.
                WebAppLifecycleEventHandler.OnApplicationStart(factory);
                try
                {
                    // The e-mail dispatcher's first run sends the queued mail; the deployment service runs the queued deployment.
                    var repository = new SqlOperationsRepository(factory);
                    var watch = Stopwatch.StartNew();
                    // Polls every 500 ms for up to 90 s. It stops once a mail has arrived and the
                    // deployment status is Error or any later value, since every value below Error
                    // counts as still running.
                    while (watch.Elapsed < TimeSpan.FromSeconds(90) && (smtp.Received.Count == 0 || repository.GetDeployment(deploymentId).Status < DeploymentStatus.Error))
                        Thread.Sleep(500);
                    // Exactly one mail, sent to the address queued above.
                    Assert.Equal("tenant@example.test", Assert.Single(smtp.Received).To.Single());
                    var deployment = repository.GetDeployment(deploymentId);
                    // On failure the deployment's message and exception are shown.
                    Assert.True(deployment.Status == DeploymentStatus.Completed, deployment.Message + deployment.Exception);
                }
                finally
                {
                    // Stops the services even when an assertion above failed.
                    WebAppLifecycleEventHandler.OnApplicationEnd(factory);
                }
            }
        }

        /// <summary>
        /// Passes if a second start before any end does not throw, and the end after it completes.
        /// </summary>
        [Fact]
        public void OnApplicationStart_AgainBeforeTheEnd_ReplacesTheRunningServices()
        {
            var factory = Factory();
            WebAppLifecycleEventHandler.OnApplicationStart(factory);
            try
            {
                // A second start while the first one's services still run.
                WebAppLifecycleEventHandler.OnApplicationStart(factory);
            }
            finally
            {
                WebAppLifecycleEventHandler.OnApplicationEnd(factory);
            }
        }
    }
}
