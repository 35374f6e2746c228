/*
 * Runs the engine's scheduled tasks once each by calling DoProcess directly, against a vConnect
 * database on PostgreSQL. Each test seeds rows, runs one task, and reads the rows or side effects
 * the task left. Factory() points Entity Framework's default connection factory at PostgreSQL and
 * builds the shared database only on its first call in the process. Tests using it therefore share
 * one database and tell their rows apart by their own ids and names; the migration test builds its
 * own database because it counts every VM. Outside effects are seen through an in-process SMTP
 * listener, a PowerShell scriptlet written by the test, and polling for a cleanup started in the
 * background.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Migrations;
using System.IO;
using System.Linq;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.Api.Data.ResourceConfigs;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.Persistence.Sql.Data.ResourceGroups;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using SelbeLix.WAP.VConnect.Api.Engine;
using SelbeLix.WAP.VConnect.Api.Engine.Usage;
using SelbeLix.WAP.VConnect.Api.Service.Email;
using SelbeLix.WAP.VConnect.Api.Tasks;
using SelbeLix.WAP.VConnect.Common;
using SelbeLix.WAP.VConnect.DataContracts.Email;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Persistence.Sql.Repositories;
using SmtpServer;
using Xunit;

namespace SelbeLix.Tests
{
    // vConnect engine: scheduled tasks run once (DoProcess, the job body that Process runs after
    // checking the database with T-SQL on a SqlConnection, which has no SQL Server here) on a vConnect
    // database on PostgreSQL, own database selbelix_test_vconnect_engine.
    public class VConnectEngineTests
    {
        /// <summary>
        /// Shared by every test that goes through Factory().
        /// </summary>
        static readonly DatabaseSetting DbSetting = new DatabaseSetting("127.0.0.1", "selbelix_test_vconnect_engine", "selbelix", "selbelix");
        /// <summary>
        /// Static, so the database is built at most once per test process, on the first Factory()
        /// call.
        /// </summary>
        static bool _created;

        /// <summary>
        /// Returns a factory on the shared database, creating the database only on the first call.
        /// </summary>
        static VConnectRepositoryFactory Factory()
        {
#pragma warning disable 618
            // Database.DefaultConnectionFactory is process-wide and obsolete, hence warning 618 is
            // suppressed; it is set before the factory is constructed.
            Database.DefaultConnectionFactory = new EntityFramework.PostgreSQL.PgConnectionFactory();
#pragma warning restore 618
            var factory = new VConnectRepositoryFactory(DbSetting);
            if (!_created)
            {
                // Only the database creation matters here; the factory Create returns is dropped
                // in favour of the one built above.
                VConnectTestDatabase.Create(DbSetting);
                _created = true;
            }
            return factory;
        }

        [Fact]
        public void EmailDispatcher_SendsQueuedMail_ToSmtp()
        {
            var factory = Factory();
            // The listener's Port reaches the dispatcher through the SMTPPort setting, and what it
            // receives is collected in Received; disposing it stops it.
            using (var smtp = new SmtpStandIn())
            {
                using (var repo = (VConnectDataContext)factory.Create())
                {
                    // The dispatcher takes its SMTP host, port and account from this settings
                    // group; the last argument is true only for the password.
                    var group = "MailNotificationSettingsGroup";
                    repo.AddOrUpdateAppSetting(group, "SMTPHost", "127.0.0.1", false);
                    repo.AddOrUpdateAppSetting(group, "SMTPPort", smtp.Port.ToString(), false);
                    repo.AddOrUpdateAppSetting(group, "SMTPUserId", "vconnect@example.test", false);
                    repo.AddOrUpdateAppSetting(group, "SMTPPassword", "secret", true);
                    // Puts the mail on the email queue, from which the dispatcher below sends it.
                    EmailHelper.SendEmail(repo, "tenant@example.test", "VM Expiry Warning", "<p>vm1 expires soon</p>");
                }

                // One pass: read the queue, send each item over SMTP, and take it off the queue.
                new EmailDispatcherScheduleTask(factory).DoProcess();

                var mail = Assert.Single(smtp.Received);
                Assert.Equal("tenant@example.test", Assert.Single(mail.To));
                // The raw message data carries the subject header.
                Assert.Contains("Subject: VM Expiry Warning", mail.Data);
            }
            using (var repo = (VConnectDataContext)factory.Create())
            {
                // Dispatched items leave the queue the dispatcher reads.
                Assert.Empty(new EmailDispatcherRepository(repo).GetItemsToDispatchFromEmailQueue());
            }
        }

        // The folder migration of a vSphere connection's VMs, a page of 100 at a time, through its scriptlet (here one that
        // moves every VM it is given): the VMs that got their folder leave the selection, so none is skipped.
        [Fact]
        public void MigrateVMsToFolders_MigratesEveryVMPastTheFirstPage()
        {
            // A separate database, because the count below must see exactly the 105 VMs seeded
            // here.
            var factory = VConnectTestDatabase.Create(new DatabaseSetting("127.0.0.1", "selbelix_test_vconnect_migrate", "selbelix", "selbelix"));
            // The task loads its scriptlet from Scriptlets under the base directory, and the test
            // writes its own script there.
            var script = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Scriptlets", "MigrateVMsToFolders.ps1");
            // The script takes the JSON written where @(VMsToMigrate) is, from between the first
            // "('" and the last "')", undoes doubled quotes, and answers success with every VM of
            // every VMDetailsList entry paired with that entry's ResourcePoolName.
            File.WriteAllText(script, string.Join("\n", "$text = @'", "@(VMsToMigrate)", "'@",
                "$json = $text.Substring($text.IndexOf(\"('\") + 2); $list = $json.Substring(0, $json.LastIndexOf(\"')\")).Replace(\"''\", \"'\") | ConvertFrom-Json",
                "$vms = @(); $rps = @(); foreach ($d in $list.VMDetailsList) { foreach ($vm in $d.VMList) { $vms += $vm; $rps += $d.ResourcePoolName } }",
                "[pscustomobject]@{ IsSuccess = $true; Message = 'moved'; MessageDetails = ''; Details = [pscustomobject]@{ PassedVMs = $vms; PassedVMsRP = $rps } }"));
            // finally removes the script even when an assertion fails, so it isn't left behind for
            // later runs.
            try
            {
                using (var repo = (VConnectDataContext)factory.Create())
                {
                    // The VMs below point at this connection, and its settings are stored as
                    // custom properties.
                    var connection = new PlatformConnectionData { ConnectionName = "vc-mig", ConnectionType = ConnectionTypeEnum.VSphere, IsEnabledForProvisioning = true, CreatedTime = DateTime.UtcNow, LastUpdatedTime = DateTime.UtcNow };
                    connection.SetCustomProperty("HostServerUrl", "https://127.0.0.1:18445/sdk");
                    connection.SetCustomProperty("UserName", "administrator@vsphere.local");
                    connection.SetCustomProperty("Password", "secret");
                    repo.PlatformConnections.Add(connection);
                    // The subscription's ResourcePoolName rp-mig is also set on every VM and is
                    // the folder name expected at the end.
                    repo.Subscriptions.Add(new SubscriptionData { SubscriptionId = "sub-mig", SubscriptionName = "Mig", ResourcePoolName = "rp-mig", CreatedTime = DateTime.UtcNow, UpdatedTime = DateTime.UtcNow, QuotaUpdatedTime = DateTime.UtcNow, DeletedTime = DateTime.UtcNow });
                    repo.SaveChanges();
                    var size = repo.AddComputeInstance(new ComputeInstanceInput { Name = "Small", Category = "General", CPUCores = 1, MemoryMB = 1024, IsEnabled = true });
                    // 105 VMs make a full page of 100 plus 5; if the next page skipped 100 rows
                    // after the first 100 had left the selection, these 5 would be missed.
                    for (var i = 0; i < 105; i++)
                        repo.VMConfigDatas.Add(new VMConfigData { SubscriptionId = "sub-mig", VMName = "vm-" + i, ResourcePoolName = "rp-mig", ConnectionId = connection.ConnectionId, ConnectionType = ConnectionTypeEnum.VSphere, ComputeInstanceId = size.Id,
                            CurrentState = ResourceConfigState.Error, DesiredState = ResourceConfigState.Created, CreateTime = DateTime.UtcNow, LastConfigUpdatedTime = DateTime.UtcNow, LastOperationTime = DateTime.UtcNow });
                    repo.SaveChanges();
                }

                new MigrateVMsToFoldersScheduledTask(factory).DoProcess();

                using (var repo = (VConnectDataContext)factory.Create())
                    Assert.Equal(105, repo.VMConfigDatas.Count(v => v.FolderName == "rp-mig"));
            }
            finally
            {
                File.Delete(script);
            }
        }

        [Fact]
        public void VMProvisioner_CleansUpADeletedSubscription()
        {
            var factory = Factory();
            using (var repo = (VConnectDataContext)factory.Create())
            {
                // Deleted but not yet cleaned up; the cleanup sets IsCleanupCompletedAfterDelete.
                repo.Subscriptions.Add(new SubscriptionData { SubscriptionId = "sub-gone", SubscriptionName = "Gone", IsDeleted = true, CreatedTime = DateTime.UtcNow, UpdatedTime = DateTime.UtcNow, QuotaUpdatedTime = DateTime.UtcNow, DeletedTime = DateTime.UtcNow });
                repo.SaveChanges();
            }

            // The provisioner starts the clean-up of deleted subscriptions as a background task.
            new VMProvisionerScheduledTask(factory).DoProcess();

            // Polls up to 100 times, 200 ms apart (about 20 seconds), each time with a new context
            // so the flag is read from the database.
            var done = false;
            for (var i = 0; i < 100 && !done; i++)
            {
                System.Threading.Thread.Sleep(200);
                using (var repo = (VConnectDataContext)factory.Create())
                    done = repo.Subscriptions.Single(s => s.SubscriptionId == "sub-gone").IsCleanupCompletedAfterDelete;
            }
            Assert.True(done);
        }

        [Fact]
        public void VMUsageRecords_FromTheHoursRawUsage()
        {
            var factory = Factory();
            // Today's midnight minus 2 hours, an hour already over: for 00:00 the window runs from
            // 22:00 to 23:00 the day before.
            var start = DateTime.UtcNow.Date.AddHours(-2);
            using (var repo = (VConnectDataContext)factory.Create())
            {
                var size = repo.AddComputeInstance(new ComputeInstanceInput { Name = "Medium", Category = "General", CPUCores = 2, MemoryMB = 4096, IsEnabled = true });
                // The VM's Id is what the raw usages below refer to.
                var vm = (VMConfigData)repo.AddVMConfig("sub-usage", new CreateVMConfigInput { VMName = "vm-usage", ComputeInstanceId = size.Id, ConnectionId = 3, ConnectionType = ConnectionTypeEnum.Aws, TemplateParamValues = new ParameterValues() }, null, "admin");
                // Two raw usages in the hour: 2 cores / 4 GB, then resized to 4 cores / 8 GB.
                repo.AddRawUsage(new RawUsageData { VMConfigId = vm.Id, ComputeInstanceName = "Medium", ComputeCores = 2, AllocatedCPUCores = 2, AllocatedMemoryMB = 4096, DiskSizeMB = 100, UsageStartTime = start.AddMinutes(-30), UsageEndTime = start.AddMinutes(20) });
                // The resize at minute 20 ends the first usage and opens this one with no end; the
                // first began 30 minutes before the window.
                repo.AddRawUsage(new RawUsageData { VMConfigId = vm.Id, ComputeInstanceName = "Medium", ComputeCores = 4, AllocatedCPUCores = 4, AllocatedMemoryMB = 8192, DiskSizeMB = 100, UsageStartTime = start.AddMinutes(20), UsageEndTime = null });
                repo.SaveChanges();

                var subscription = new SubscriptionData { SubscriptionId = "sub-usage", AdminId = "admin@example.test" };
                // One record for the one VM in [start, start + 1 hour); the subscription isn't
                // stored, and only its ids feed the record.
                var record = Assert.Single(new VMUsageRecordsGenerator(start, start.AddHours(1)).GetUsageRecords(repo, subscription, false, new List<string>(), new List<string>()));

                Func<string, string> resource = name => record.Resources.Single(r => r.Key == name).Value;
                // Within the window the first usage covers 20 minutes at 2 cores / 4096 MB and the
                // second 40 minutes at 4 cores / 8192 MB; compute units and max memory follow the
                // larger size, and the average CPU count comes out 3.
                Assert.Equal("4", resource("ComputeUnits"));
                Assert.Equal("3", resource("CPUAllocationCount-Average"));
                Assert.Equal("8192", resource("MemoryAllocated-Max"));
                // Subscriber is AdminId, an underscore, then SubscriptionId.
                Assert.Equal("admin@example.test_sub-usage", record.Properties.Single(p => p.Key == "Subscriber").Value);
            }
        }

        [Fact]
        public void ResourceConfigTask_FailsOperationsPastTheTimeout()
        {
            var factory = Factory();
            long stale, fresh;
            using (var repo = (VConnectDataContext)factory.Create())
            {
                repo.Subscriptions.Add(new SubscriptionData { SubscriptionId = "sub-rc", SubscriptionName = "Rc", CreatedTime = DateTime.UtcNow, UpdatedTime = DateTime.UtcNow, QuotaUpdatedTime = DateTime.UtcNow, DeletedTime = DateTime.UtcNow });
                var group = new ResourceGroupData { SubscriptionId = "sub-rc", Name = "rg", CreatedTime = DateTime.UtcNow, LastUpdatedTime = DateTime.UtcNow };
                repo.ResourceGroups.Add(group);
                // Builds a VM config mid-creation whose last operation was hoursAgo hours back.
                Func<string, double, ResourceConfigData> config = (name, hoursAgo) => new ResourceConfigData { SubscriptionId = "sub-rc", ResourceName = name, ResourceType = ResourceConfigType.VirtualMachine, ResourceGroup = group, CreateTime = DateTime.UtcNow, LastConfigUpdatedTime = DateTime.UtcNow, LastOperationTime = DateTime.UtcNow.AddHours(-hoursAgo), CurrentState = ResourceConfigState.Configuring, DesiredState = ResourceConfigState.Created, OperationStatus = ResourceConfigOperationStatus.CreateInProgress };
                // 7 hours is past the 6-hour timeout, and 1 hour is inside it.
                var a = config("stale", 7);
                var b = config("fresh", 1);
                repo.ResourceConfigs.Add(a);
                repo.ResourceConfigs.Add(b);
                repo.SaveChanges();
                stale = a.Id;
                fresh = b.Id;
            }

            // With no stored setting the operation timeout is 6 hours.
            new ResourceConfigScheduledTask(factory).DoProcess();

            using (var repo = (VConnectDataContext)factory.Create())
            {
                var a = repo.ResourceConfigs.Single(rc => rc.Id == stale);
                // The stale config is failed (Error / Failed), while the fresh one keeps
                // CreateInProgress.
                Assert.Equal(ResourceConfigState.Error, a.CurrentState);
                Assert.Equal(ResourceConfigOperationStatus.Failed, a.OperationStatus);
                Assert.Equal(ResourceConfigOperationStatus.CreateInProgress, repo.ResourceConfigs.Single(rc => rc.Id == fresh).OperationStatus);
            }
        }

        [Fact]
        public void AgentHealthUpdater_StoresHealthOfTheRunningTasks()
        {
            var factory = Factory();
            var services = new List<IBackgroundService>();
            var email = new EmailDispatcherScheduleTask(factory);
            services.Add(email);
            // The updater gets the list before it is added to it, yet its own health is stored, so
            // it reads the list when it runs.
            var updater = new AgentHealthStatusUpdaterScheduledTask(factory, services);
            services.Add(updater);

            // Before its first run a task reports itself in process; the updater stores both tasks' health.
            updater.DoProcess();

            // factory.Create() is enough here, since GetAllAgentHealths needs no cast.
            using (var repo = factory.Create())
            {
                var healths = repo.GetAllAgentHealths().ToList();
                // AgentId is the task's class name; the email task never ran, so it is Inprocess.
                Assert.Equal(AgentHealthStatus.Inprocess, healths.Single(h => h.AgentId == "EmailDispatcherScheduleTask").HealthStatus);
                // The updater records itself along with this machine's name.
                Assert.Contains(healths, h => h.AgentId == "AgentHealthStatusUpdaterScheduledTask" && h.MachineName == Environment.MachineName);
            }
        }
    }
}
