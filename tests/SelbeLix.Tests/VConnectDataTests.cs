using System;
using System.Collections.Generic;
using SelbeLix.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.Persistence.Sql.Repositories;
using System.Data.Entity;
using System.Linq;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.Api.Data.Quota;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM;
using SelbeLix.WAP.VConnect.Common;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using SelbeLix.Operations.Common;
using SelbeLix.Operations.Persistence.Sql;
using SelbeLix.Operations.Persistence.Sql.DataModel;
using Xunit;

namespace SelbeLix.Tests
{
    // vConnect data: the repository (VConnectDataContext) on PostgreSQL, own database selbelix_test_vconnect_data.
    public class VConnectDataTests
    {
        static readonly DatabaseSetting DbSetting = new DatabaseSetting("127.0.0.1", "selbelix_test_vconnect_data", "selbelix", "selbelix");
        static bool _created;

        static VConnectDataContext Repository()
        {
            // Another test class points EF's global connection factory at its own database; connection strings go to their own.
#pragma warning disable 618
            Database.DefaultConnectionFactory = new EntityFramework.PostgreSQL.PgConnectionFactory();
#pragma warning restore 618
            // An empty database, taken to the current schema and seeded as the program does: DbConfigurer's
            // migration (Configuration) through the factory's forced InitializeDatabase.
            var factory = _created ? new VConnectRepositoryFactory(DbSetting) : VConnectTestDatabase.Create(DbSetting, throughDbConfigurer: true);
            _created = true;
            return (VConnectDataContext)factory.Create();
        }

        [Fact]
        public void Schema_ThroughDbConfigurer_StoresASubscriptionAndAVM()
        {
            int vmId;
            using (var repo = Repository())
            {
                // The database check (select GetDate() on a SqlConnection, answered by the SQL Server stand-in) passes,
                // and the seed stamped the configuration's version.
                Assert.True(new VConnectRepositoryFactory(DbSetting).ValidateDbSetting(out var message), message);
                Assert.Equal(SelbeLix.WAP.VConnect.Api.Migrations.Configuration.CurrentDbVersion.ToString(), repo.AppSettings.Single(s => s.Key == "CurrentConfiguredDBVersion").Value);

                // Stored soft-deleted, so the other tests' active subscription counts don't see it.
                repo.Subscriptions.Add(new SubscriptionData { SubscriptionId = "sub-db", SubscriptionName = "Through DbConfigurer", IsDeleted = true, CreatedTime = DateTime.UtcNow, UpdatedTime = DateTime.UtcNow, QuotaUpdatedTime = DateTime.UtcNow, DeletedTime = DateTime.UtcNow });
                repo.SaveChanges();
                var size = repo.ComputeInstances.First();
                vmId = repo.AddVMConfig("sub-db", new CreateVMConfigInput { VMName = "vm-db", ComputeInstanceId = size.Id, ConnectionId = 8, ConnectionType = ConnectionTypeEnum.VCenter, TemplateParamValues = new ParameterValues() }, null, "admin").Id;
            }
            using (var repo = (VConnectDataContext)new VConnectRepositoryFactory(DbSetting).Create())
            {
                Assert.Equal("Through DbConfigurer", repo.GetSubscriptionData("sub-db").SubscriptionName);
                Assert.Equal("vm-db", repo.GetVMConfig("sub-db", vmId).VMName);
            }
        }

        [Fact]
        public void Schema_ThroughDbConfigurer_AFailedUpgradeIsNotReportedDone()
        {
            using (Repository()) { }
            // With a wrong password the upgrade fails: the forced initialisation throws instead of answering "Initialized Database".
            var wrongPassword = new DatabaseSetting(DbSetting.ServerName, DbSetting.DatabaseName, DbSetting.UserName, "wrong");
            Assert.ThrowsAny<Exception>(() => new VConnectRepositoryFactory(wrongPassword).InitializeDatabase(true));
        }

        [Fact]
        public void Subscriptions_AndSettings()
        {
            using (var repo = Repository())
            {
                repo.Subscriptions.Add(new SubscriptionData { SubscriptionId = "sub-1", SubscriptionName = "One", CreatedTime = DateTime.UtcNow, UpdatedTime = DateTime.UtcNow, QuotaUpdatedTime = DateTime.UtcNow, DeletedTime = DateTime.UtcNow });
                repo.Subscriptions.Add(new SubscriptionData { SubscriptionId = "sub-2", IsDeleted = true, CreatedTime = DateTime.UtcNow, UpdatedTime = DateTime.UtcNow, QuotaUpdatedTime = DateTime.UtcNow, DeletedTime = DateTime.UtcNow });
                repo.SaveChanges();

                Assert.Equal(1, repo.GetActiveSubscriptionsCount());
                Assert.Equal("One", repo.GetSubscriptionData("sub-1").SubscriptionName);

                // An encrypted setting is stored protected and read back in clear.
                repo.AddOrUpdateAppSetting("MailNotificationSettingsGroup", "SMTPPassword", "secret", true);
                Assert.NotEqual("secret", repo.AppSettings.Single(s => s.Key == "SMTPPassword").Value);
                Assert.Equal("secret", repo.GetAppSettingsInfo("MailNotificationSettingsGroup").Single(s => s.Key == "SMTPPassword").Value);
            }
        }
        [Fact]
        public void AppSettings_ReadThenSaved_KeepsProtectedValuesAndSavesTheChange()
        {
            using (var repo = Repository())
            {
                repo.UpdateLicenseInvalidatedDate(new DateTime(2026, 1, 2));
                repo.SaveSmtpSettings(new SelbeLix.WAP.VConnect.DataContracts.Email.SmtpSettings { SMTPHost = "smtp-a.test", SMTPPort = 25, SMTPUserId = "mailer", SMTPPassword = "pw" });
            }
            using (var repo = (VConnectDataContext)new VConnectRepositoryFactory(DbSetting).Create())
            {
                // A group holding a protected value is read, then the admin saves a changed SMTP host on the same context.
                repo.GetAppSettings("MiscSettings").ToList();
                repo.SaveSmtpSettings(new SelbeLix.WAP.VConnect.DataContracts.Email.SmtpSettings { SMTPHost = "smtp-b.test", SMTPPort = 25, SMTPUserId = "mailer", SMTPPassword = "pw" });
            }
            using (var repo = (VConnectDataContext)new VConnectRepositoryFactory(DbSetting).Create())
            {
                Assert.Equal(new DateTime(2026, 1, 2).ToString(), repo.GetLicenseInvalidatedDateString());
                Assert.Equal("smtp-b.test", repo.GetSmtpAppSettings("MailNotificationSettingsGroup").SMTPHost);
            }
        }

        [Fact]
        public void VMConfigsWithName_MatchTheNameInAnyCase()
        {
            using (var repo = Repository())
            {
                repo.AddVMConfig("sub-name", new CreateVMConfigInput { VMName = "Web-01", ComputeInstanceId = repo.ComputeInstances.First().Id, ConnectionId = 11, ConnectionType = ConnectionTypeEnum.VCenter, TemplateParamValues = new ParameterValues() }, null, "admin");
                Assert.True(repo.IsVmNameExists("sub-name", "web-01"));
                Assert.Equal("Web-01", repo.GetVMConfigsWithName("WEB-01", "sub-name", 11).Single().VMName);
            }
        }

        [Fact]
        public void VirtualMachines_StateAndUsage()
        {
            using (var repo = Repository())
            {
                var size = repo.AddComputeInstance(new ComputeInstanceInput { Name = "Small", Category = "General", CPUCores = 1, MemoryMB = 2048, IsEnabled = true });
                var input = new CreateVMConfigInput { VMName = "vm1", ComputeInstanceId = size.Id, ConnectionId = 7, ConnectionType = ConnectionTypeEnum.VCenter, TemplateParamValues = new ParameterValues() };
                var vm = (VMConfigData)repo.AddVMConfig("sub-vm", input, null, "admin");

                // A new VM is being configured towards created; the same name on the same connection is refused.
                Assert.Equal(ResourceConfigState.Configuring, vm.CurrentState);
                Assert.Equal(ResourceConfigState.Created, vm.DesiredState);
                Assert.Throws<Exception>(() => repo.AddVMConfig("sub-vm", input, null, "admin"));

                // Once its deployment runs it counts as being created on its platform.
                Assert.Empty(repo.GetVMConfigsInCreatingStatus(ConnectionTypeEnum.VCenter));
                vm.OperationStatus = ResourceConfigOperationStatus.CreateInProgress;
                repo.SaveChanges();
                Assert.Equal(vm.Id, repo.GetVMConfigsInCreatingStatus(ConnectionTypeEnum.VCenter).Single().Id);
                Assert.Equal("vm1", repo.GetVMConfig("sub-vm", vm.Id).VMName);

                // Usage: the open raw usage record of a VM is the one without an end time.
                repo.AddRawUsage(new RawUsageData { VMConfigId = vm.Id, ComputeInstanceName = "Small", UsageStartTime = DateTime.UtcNow.AddHours(-1), UsageEndTime = null });
                repo.SaveChanges();
                var open = repo.GetLastRawUsage(vm.Id);
                Assert.NotNull(open);
                ((RawUsageData)open).UsageEndTime = DateTime.UtcNow;
                repo.SaveChanges();
                Assert.Null(repo.GetLastRawUsage(vm.Id));
            }
        }
        [Fact]
        public void TemplatesParamSpecsAndQuotas()
        {
            using (var repo = Repository())
            {
                var template = new VMTemplateDefData { Name = "win2019", DisplayName = "Windows 2019", IsEnabled = true, Connection = new VSphereConnectionData { ConnectionName = "vc", HostServerUrl = "https://127.0.0.1/sdk", CreatedTime = DateTime.UtcNow, LastUpdatedTime = DateTime.UtcNow } };
                repo.VMTemplateDefs.Add(template);
                var spec = new ParamSpecData { Name = "Network", ConnectionTypeHint = ConnectionTypeEnum.VCenter.ToString() };
                repo.ParamSpecs.Add(spec);
                repo.SaveChanges();

                // Parameter specs are listed per connection type, and one mapped to a template can't be removed.
                Assert.Equal("Network", repo.GetConnectionParamSpecs(ConnectionTypeEnum.VCenter).Single().Name);
                Assert.Empty(repo.GetConnectionParamSpecs(ConnectionTypeEnum.Azure));
                repo.AddVMTemplateParamSpec(template.VMTemplateId, spec.Id);
                repo.SaveChanges();
                Assert.Equal(spec.Id, repo.GetVMTemplateParamSpec(template.VMTemplateId).ParamSpecId);
                Assert.Throws<SelbeLixOpError>(() => repo.RemoveParamSpec(spec.Id));

                // Named quotas resolve to their ids in the order asked.
                repo.Quotas.Add(new QuotaData { Name = "Gold", Version = "1", CreatedDate = DateTime.UtcNow, UpdatedDate = DateTime.UtcNow });
                repo.Quotas.Add(new QuotaData { Name = "Silver", Version = "1", CreatedDate = DateTime.UtcNow, UpdatedDate = DateTime.UtcNow });
                repo.SaveChanges();
                var ids = repo.GetQuotaIds(new[] { "Silver", "Gold" });
                Assert.Equal(new[] { repo.Quotas.Single(q => q.Name == "Silver").Id, repo.Quotas.Single(q => q.Name == "Gold").Id }, ids);
            }
        }

        [Fact]
        public void Subscriptions_ThroughTheContract()
        {
            using (var repo = Repository())
            {
                // The portal's subscription contract is stored and read back: state, co-admins and
                // the tenant operation permissions (as the TenantOperationCommands quota setting).
                // (UpdateSubscription creates a missing row without the default resource group and
                // roles, which this database has no seed for.)
                var subscriptions = new SubscriptionsRepository(repo);
                subscriptions.UpdateSubscription(new Subscription { SubscriptionId = "sub-c", SubscriptionName = "Contract", AdminId = "admin@c", CoAdminIds = new List<string> { "a@c", "b@c" }, State = SubscriptionState.Suspended });
                new SubscriptionPermissionsRepository(repo).AddOrUpdateSubscriptionPermissions("[{\"PermissionName\":\"StartVM\",\"IsAllowed\":true}]", "sub-c");

                var back = subscriptions.GetSubscription("sub-c");
                Assert.Equal("Contract", back.SubscriptionName);
                Assert.Equal(SubscriptionState.Suspended, back.State);
                Assert.Equal(new[] { "a@c", "b@c" }, back.CoAdminIds);
                Assert.Contains("StartVM", back.QuotaSettings.Single(q => q.Key == "TenantOperationCommands").Value);
                Assert.Null(subscriptions.GetSubscription("sub-none"));

                // Soft-deleted again, so the other tests' active subscription counts don't see it.
                repo.Subscriptions.Single(s => s.SubscriptionId == "sub-c").IsDeleted = true;
                repo.SaveChanges();
            }
        }

        [Fact]
        public void Subscriptions_AndTheirFolders()
        {
            using (var repo = Repository())
            {
                // A subscription row without its vCenter folder and resource pool (stored soft-deleted,
                // so the other tests' active subscription counts don't see it).
                repo.Subscriptions.Add(new SubscriptionData { SubscriptionId = "sub-f", AdminId = "owner@f", IsDeleted = true });
                repo.SaveChanges();
                var subscriptions = new SubscriptionsRepository(repo);
                subscriptions.UpdateSubscription(new Subscription { SubscriptionId = "sub-f", QuotaSettings = new List<QuotaSetting> { new QuotaSetting { Key = "RootFolderPathForVMFolders", Value = "DC1/vm/Tenants" } } });

                // The update names both after the subscription's location (admin and id), under the plan's root folder path.
                var sub = repo.GetSubscriptionData("sub-f");
                Assert.Equal("owner@f:sub-f", sub.FolderName);
                Assert.Equal("owner@f:sub-f", sub.ResourcePoolName);
                Assert.Equal("DC1/vm/Tenants", sub.RootFolderPathForVMFolders);

                // A folder set earlier is kept; an empty root folder path in the plan clears it.
                ((SubscriptionData)sub).FolderName = "Tenant F";
                repo.SaveChanges();
                subscriptions.UpdateSubscription(new Subscription { SubscriptionId = "sub-f", QuotaSettings = new List<QuotaSetting> { new QuotaSetting { Key = "RootFolderPathForVMFolders", Value = "" } } });
            }
            using (var repo = (VConnectDataContext)new VConnectRepositoryFactory(DbSetting).Create())
            {
                var sub = repo.GetSubscriptionData("sub-f");
                Assert.Equal("Tenant F", sub.FolderName);
                Assert.Null(sub.RootFolderPathForVMFolders);
            }
        }

        [Fact]
        public void DeploymentRequests_AndApprovals()
        {
            long approvedId, deniedId;
            using (var repo = Repository())
            {
                // Two requests wait for approval; the subscription's approval definition is set, then changed (one row).
                // (The subscription is stored soft-deleted, so the other tests' active subscription counts don't see it.)
                repo.Subscriptions.Add(new SubscriptionData { SubscriptionId = "sub-dr", IsDeleted = true });
                var approved = new DeploymentRequestData { Name = "web", DeploymentTemplateJson = "{}", SubscriptionId = "sub-dr", Type = RequestType.DeploymentRequest, CreatedBy = "user@dr", CreatedDateTime = DateTime.UtcNow, Status = DeploymentRequestStatus.WaitingForApproval };
                var denied = new DeploymentRequestData { Name = "db", DeploymentTemplateJson = "{}", SubscriptionId = "sub-dr", Type = RequestType.DeploymentRequest, CreatedBy = "user@dr", CreatedDateTime = DateTime.UtcNow, Status = DeploymentRequestStatus.WaitingForApproval };
                repo.DeploymentRequests.Add(approved);
                repo.DeploymentRequests.Add(denied);
                repo.UpdateOrAddSubscriptionRequestDefinition("sub-dr", "MachineRequest", 5);
                repo.UpdateOrAddSubscriptionRequestDefinition("sub-dr", "MachineRequest", 7);

                // Each request is linked to its approval workflow and request form.
                repo.DeploymentRequestWorkflows.Add(new DeploymentRequestWorkflow { DeploymentRequestId = approved.Id, RequestWorkflowInstanceId = Guid.NewGuid(), RequestFormId = 41 });
                repo.DeploymentRequestWorkflows.Add(new DeploymentRequestWorkflow { DeploymentRequestId = denied.Id, RequestWorkflowInstanceId = Guid.NewGuid(), RequestFormId = 42 });
                repo.SaveChanges();
                using (var other = (VConnectDataContext)new VConnectRepositoryFactory(DbSetting).Create())
                    Assert.Equal(DeploymentRequestStatus.WaitingForApproval, other.DeploymentRequests.Single(r => r.Id == approved.Id).Status);

                // The approvers' answers, as the approve and deny calls store them.
                approved.Status = DeploymentRequestStatus.Approved;
                denied.Status = DeploymentRequestStatus.Denied;
                repo.SaveChanges();
                approvedId = approved.Id;
                deniedId = denied.Id;

                // A VM ordered for approval waits in PendingApproval.
                var vm = repo.AddApprovalVMConfig("sub-dr", new CreateVMConfigInput { VMName = "vm-dr", ComputeInstanceId = repo.ComputeInstances.First().Id, ConnectionId = 9, ConnectionType = ConnectionTypeEnum.VCenter, TemplateParamValues = new ParameterValues() }, "user@dr");
                Assert.Equal(ResourceConfigOperationStatus.PendingApproval, vm.OperationStatus);
                Assert.Equal(ResourceConfigState.PendingApproval, vm.CurrentState);
            }
            using (var repo = (VConnectDataContext)new VConnectRepositoryFactory(DbSetting).Create())
            {
                Assert.Equal(7, repo.GetSubscriptionRequestDefinitions("sub-dr").Single().RequestDefinitionId);
                // A request form leads back to its request, whose status reads back by name.
                var form = repo.GetDeploymentRequestWorkFlow(41);
                Assert.Equal(approvedId, form.DeploymentRequestId);
                Assert.Equal("Approved", repo.DeploymentRequests.Single(r => r.Id == form.DeploymentRequestId).StatusString);
                Assert.Equal(deniedId, repo.GetDeploymentRequestWorkFlow(42).DeploymentRequestId);
                Assert.Equal(DeploymentRequestStatus.Denied, repo.DeploymentRequests.Single(r => r.Id == deniedId).Status);
                Assert.Null(repo.GetDeploymentRequestWorkFlow(43));
            }
        }

        [Fact]
        public void UsageRecords()
        {
            var now = DateTime.UtcNow.Date;
            using (var repo = Repository())
            {
                // Records older than the retention (the seeded 60 days) are purged; newer ones stay.
                repo.AddUsageRecords(new[]
                {
                    new UsageRecordData { ResourceId = "vm-u", SubscriptionId = "sub-u", ServiceType = "VM", StartTime = now.AddDays(-90), EndTime = now.AddDays(-90).AddHours(1) },
                    new UsageRecordData { ResourceId = "vm-u", SubscriptionId = "sub-u", ServiceType = "VM", StartTime = now.AddDays(-1), EndTime = now.AddDays(-1).AddHours(1) },
                });
                repo.PurgeUsageRecords();
            }
            using (var repo = (VConnectDataContext)new VConnectRepositoryFactory(DbSetting).Create())
            {
                Assert.Equal(now.AddDays(-1), repo.UsageRecords.Single(u => u.SubscriptionId == "sub-u").StartTime);

                // One record per resource, subscription and hour: the same hour again is refused.
                Assert.Throws<System.Data.Entity.Infrastructure.DbUpdateException>(() => repo.AddUsageRecord(new UsageRecordData { ResourceId = "vm-u", SubscriptionId = "sub-u", ServiceType = "VM", StartTime = now.AddDays(-1), EndTime = now.AddDays(-1).AddHours(1) }));
            }
            using (var repo = (VConnectDataContext)new VConnectRepositoryFactory(DbSetting).Create())
            {
                // Billing resumes from the earliest hour processed among the subscriptions not deleted.
                repo.Subscriptions.Add(new SubscriptionData { SubscriptionId = "sub-u1", LastProcessedUsageTime = now.AddHours(-5) });
                repo.Subscriptions.Add(new SubscriptionData { SubscriptionId = "sub-u2", LastProcessedUsageTime = now.AddHours(-2) });
                repo.Subscriptions.Add(new SubscriptionData { SubscriptionId = "sub-u3", LastProcessedUsageTime = now.AddHours(-9), IsDeleted = true });
                repo.SaveChanges();
                Assert.Equal(now.AddHours(-5), repo.GetLastProcessedBillingUsageTime());

                // Soft-deleted again, so the other tests' active subscription counts don't see them.
                foreach (var s in repo.Subscriptions.Where(s => s.SubscriptionId.StartsWith("sub-u")).ToList()) s.IsDeleted = true;
                repo.SaveChanges();
            }
        }
    }
}
