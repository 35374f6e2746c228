using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Migrations;
using System.Linq;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.Api.Engine;
using SelbeLix.WAP.VConnect.Api.Engine.Usage;
using SelbeLix.WAP.VConnect.Api.Service;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.Backups;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM;
using SelbeLix.WAP.VConnect.Common;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using Xunit;

namespace SelbeLix.Tests
{
    // vConnect backup schedules and the hourly usage aggregator, own database
    // selbelix_test_vconnect_backup.
    public class VConnectBackupTests
    {
        static readonly DatabaseSetting DbSetting = new DatabaseSetting("127.0.0.1", "selbelix_test_vconnect_backup", "selbelix", "selbelix");

        static VConnectRepositoryFactory Factory()
        {
            return VConnectTestDatabase.Create(DbSetting);
        }

        // A subscription with one vCenter VM (2 cores, 4 GB) and its runtime row; returns the VM config id.
        static int SeedVM(VConnectDataContext repo, string subscriptionId)
        {
            var connection = new PlatformConnectionData { ConnectionName = "vc-backup", ConnectionType = ConnectionTypeEnum.VCenter, CreatedTime = DateTime.UtcNow, LastUpdatedTime = DateTime.UtcNow };
            repo.PlatformConnections.Add(connection);
            repo.Subscriptions.Add(new SubscriptionData { SubscriptionId = subscriptionId, SubscriptionName = "Backup", AdminId = "admin@example.test", CreatedTime = DateTime.UtcNow, UpdatedTime = DateTime.UtcNow, QuotaUpdatedTime = DateTime.UtcNow, DeletedTime = DateTime.UtcNow });
            repo.SaveChanges();
            var size = repo.AddComputeInstance(new ComputeInstanceInput { Name = "Medium", Category = "General", CPUCores = 2, MemoryMB = 4096, IsEnabled = true });
            var vm = new VMConfigData
            {
                SubscriptionId = subscriptionId, VMName = "app01", UniqueId = "vm-101", ConnectionId = connection.ConnectionId, ConnectionType = ConnectionTypeEnum.VCenter,
                ComputeInstanceId = size.Id, CurrentState = ResourceConfigState.Created, DesiredState = ResourceConfigState.Created, OperationStatus = ResourceConfigOperationStatus.Succeeded,
                CreateTime = DateTime.UtcNow, LastConfigUpdatedTime = DateTime.UtcNow, LastOperationTime = DateTime.UtcNow
            };
            repo.VMConfigDatas.Add(vm);
            repo.SaveChanges();
            repo.VMRuntimeDatas.Add(new VMRuntimeData { VMConfigDataId = vm.Id, ConfigNumCpu = 2, ConfigMemoryMB = 4096, LastUpdatedTime = DateTime.UtcNow });
            repo.SaveChanges();
            return vm.Id;
        }

        // The aggregator's hour from VM state: the VM ran through the hour (one raw usage row); the
        // scheduled task writes nothing without a licence, while the VM generator it runs per
        // subscription gives the hour's record from that state.
        [Fact]
        public void UsageAggregator_HourlyVMRecordFromVMState_HeldBackWithoutALicence()
        {
            var factory = Factory();
            var now = DateTime.UtcNow;
            var hour = new DateTime(now.Year, now.Month, now.Day, now.Hour, 0, 0, DateTimeKind.Utc).AddHours(-2);
            using (var repo = (VConnectDataContext)factory.Create())
            {
                var vmId = SeedVM(repo, "sub-usage");
                repo.RawUsages.Add(new RawUsageData { VMConfigId = vmId, ComputeInstanceName = "Medium", ComputeCores = 2, AllocatedCPUCores = 2, AllocatedMemoryMB = 4096, DiskSizeMB = 40960, UsageStartTime = hour.AddHours(-3), UsageEndTime = null });
                repo.SaveChanges();
            }

            new UsageAggregatorScheduledTask(factory).DoProcess();

            using (var repo = (VConnectDataContext)factory.Create())
            {
                Assert.Empty(repo.UsageRecords.ToList());
                var subscription = repo.Subscriptions.Single(s => s.SubscriptionId == "sub-usage");
                Assert.Null(subscription.LastProcessedUsageTime);

                var record = Assert.Single(new VMUsageRecordsGenerator(hour, hour.AddHours(1)).GetUsageRecords(repo, subscription, false, new List<string>(), new List<string>()));
                Assert.Equal("VirtualMachine", record.ServiceType);
                Assert.Equal(hour.AddHours(1), record.EndTime);
                Assert.Equal("2", record.Resources.Single(r => r.Key == "ComputeUnits").Value);
                Assert.Equal("4096", record.Resources.Single(r => r.Key == "MemoryAllocated-Max").Value);
                Assert.Equal("app01", record.Properties.Single(p => p.Key == "VMName").Value);
            }
        }

        // The backup rules: without a licence a Commvault schedule is refused and the VM's call log
        // is marked failed; a schedule for an unknown VM is refused before anything is logged.
        [Fact]
        public void BackupSchedule_RefusedWithoutLicence_AndForAnUnknownVM()
        {
            var factory = Factory();
            int vmId;
            int backupConnectionId;
            using (var repo = (VConnectDataContext)factory.Create())
            {
                vmId = SeedVM(repo, "sub-backup");
                var commvault = new PlatformConnectionData { ConnectionName = "cv-lab", ConnectionType = ConnectionTypeEnum.Commvault, CreatedTime = DateTime.UtcNow, LastUpdatedTime = DateTime.UtcNow };
                commvault.SetCustomProperty("WebConsoleUrl", "http://127.0.0.1:18461/webconsole/api");
                repo.PlatformConnections.Add(commvault);
                repo.SaveChanges();
                backupConnectionId = commvault.ConnectionId;
            }
            var service = new BackupSchedulesService(factory, false);
            CreateBackupScheduleIn Input(string vm) => new CreateBackupScheduleIn
            {
                Name = "daily", VMPlatform = ScheduleConstants.VMPlatform.VMWare, SchedulingFrequency = "Daily", ScheduleTime = "22:00", RetentionPoints = 7,
                VirtualMachines = new List<string> { vm }, BackupConnectionId = backupConnectionId, BackupConnectionType = ConnectionTypeEnum.Commvault
            };

            var refused = Assert.ThrowsAny<Exception>(() => service.Create("sub-backup", Input(vmId.ToString()), "tenant@example.test").GetAwaiter().GetResult());
            Assert.Equal(StringConstants.BackupScheduleCreateFail + StringConstants.FeatureNotLicensed, refused.Message);
            Assert.ThrowsAny<Exception>(() => service.Create("sub-backup", Input("9999"), "tenant@example.test").GetAwaiter().GetResult());

            using (var repo = (VConnectDataContext)factory.Create())
            {
                var log = Assert.Single(repo.CallLogs.ToList());
                Assert.Equal("app01", log.TargetResourceName);
                Assert.True(log.IsError);
                Assert.Equal(StringConstants.FeatureNotLicensed, log.Message);
            }
        }

        // A Veeam and a Commvault schedule job that fail while the database is gone (its login
        // refused): the failure's own status writes fail too, yet each job is marked failed and
        // nothing escapes the job's async void method (which would be posted to the context, and
        // with none would end the process).
        [Fact]
        public void BackupJobs_FailingWithTheDatabaseGone_AreMarkedFailed()
        {
            Factory();
            var gone = new VConnectRepositoryFactory(new DatabaseSetting("127.0.0.1", "selbelix_test_vconnect_backup", "selbelix", "wrong-password"));
            var input = new CreateBackupScheduleIn { Name = "daily", VMPlatform = ScheduleConstants.VMPlatform.HyperV, VirtualMachines = new List<string> { "app01" } };
            FailsAndIsMarkedFailed(new CreateVeeamBackupLongRunningJob(gone, "sub-gone", input, "tenant@example.test", null, "sub-gone", new List<string> { Guid.NewGuid().ToString() }), "Failed to create Backup Schedule.");
            FailsAndIsMarkedFailed(new SelbeLix.WAP.VConnect.Api.Service.Backups.CreateCommvaultBackupLongRunningJob(gone, "sub-gone", input, "tenant@example.test", null, null, "sub-gone", new List<string> { Guid.NewGuid().ToString() }), "Failed to create Commvault backup schedule");
        }

        // A monthly Commvault schedule on the second Tuesday goes to the console as Commvault's
        // monthly relative schedule (freq_type 32: day 3 of the week, week 2 of the month), not as
        // a monthly one (16), which would run on the 3rd of each month. Weekly and daily schedules
        // go with their codes (8 and 4), not with the words.
        [Fact]
        public void CommvaultSchedule_MonthlyOnAWeekday_IsMonthlyRelative()
        {
            const string url = "http://127.0.0.1:18755/webconsole/api";
            using (new CommvaultApi.CommvaultStandIn(url))
            {
                var client = new SelbeLix.WAP.VConnect.Platforms.Commvault.CommvaultClient(url, "backup-admin", "secret");
                var input = new CreateBackupScheduleIn { Name = "monthly", SchedulingFrequency = "Monthly", DayOfWeek = "Tuesday", WeekOfMonth = "Second", ScheduleTime = "22:00", RetentionPoints = 7 };
                var job = new SelbeLix.WAP.VConnect.Api.Service.Backups.Commvault.CreateCommvaultBackupJob(null, "sub-monthly", input, "job-1", null, null, null);
                job.CreateTask(client, new List<SelbeLix.WAP.VConnect.DataContracts.Backups.Commvault.XmlRequests.Associations>()).GetAwaiter().GetResult();

                var pattern = Assert.Single(client.GetSchedulesAsync().Result.TaskDetail).SubTasks[0].Pattern;
                Assert.Equal(32, pattern.Freq_type);
                Assert.Equal(3, pattern.Freq_interval);
                Assert.Equal(2, pattern.Freq_relative_interval);

                foreach (var frequency in new[] { "Weekly", "Daily" })
                    new SelbeLix.WAP.VConnect.Api.Service.Backups.Commvault.CreateCommvaultBackupJob(null, "sub-monthly", new CreateBackupScheduleIn { Name = frequency, SchedulingFrequency = frequency, DayOfWeek = "Tuesday", ScheduleTime = "22:00", RetentionPoints = 7 }, "job-1", null, null, null)
                        .CreateTask(client, new List<SelbeLix.WAP.VConnect.DataContracts.Backups.Commvault.XmlRequests.Associations>()).GetAwaiter().GetResult();
                Assert.Equal(new[] { 32, 8, 4 }, client.GetSchedulesAsync().Result.TaskDetail.Select(t => t.SubTasks[0].Pattern.Freq_type));
            }
        }

        // Runs a long-running job (its async void Execute) under a context that counts what is posted to it: the job
        // must end marked failed, its error starting with errorStart, and nothing may escape it.
        internal static void FailsAndIsMarkedFailed(LongRunningJobBase job, string errorStart)
        {
            job.JobId = LongRunningJobsService.Instance.CreateNewJob("sub-gone").JobId;
            var context = new PostedCallbacks();
            var previous = System.Threading.SynchronizationContext.Current;
            System.Threading.SynchronizationContext.SetSynchronizationContext(context);
            try
            {
                job.GetType().GetMethod("Execute", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(job, null);
            }
            finally
            {
                System.Threading.SynchronizationContext.SetSynchronizationContext(previous);
            }
            Assert.Equal(0, context.Posted);
            var status = LongRunningJobsService.Instance.GetJobStatus(job.JobId);
            Assert.Equal("Failed", status.Result);
            Assert.StartsWith(errorStart, status.ErrorMessage);
        }

        // Counts what is posted to it (an async void method's escaping exception) without running it.
        class PostedCallbacks : System.Threading.SynchronizationContext
        {
            public int Posted;
            public override void Post(System.Threading.SendOrPostCallback d, object state) { Posted++; }
        }
    }
}
