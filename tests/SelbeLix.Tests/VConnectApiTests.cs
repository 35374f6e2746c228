/*
 * Tests that drive the vConnect Web API's controllers over HTTP through the in-process client from
 * VConnectApiHost (Client, UseDatabase and Read are imported statically from it) and check both
 * the responses and the rows left in the database. Most tests first call Factory() to get a
 * repository factory for this class's own PostgreSQL database and seed rows through a
 * VConnectDataContext. They then open a UseDatabase scope and a client, in that order, so the
 * controllers read what was seeded. Afterwards some tests open a fresh context to check what the
 * API wrote. The long-running job test relies on the process-wide LongRunningJobsService.Instance
 * that the controller also reads.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Migrations;
using System.Net;
using System.Net.Http;
using System.Linq;
using System.Web;
using System.Web.Http;
using Microsoft.WindowsAzure.Server.AdminManagement.DataContracts;
using Microsoft.WindowsAzure.Server.Management;
using SelbeLix.WAP.VConnect.Api;
using SelbeLix.WAP.VConnect.Api.DataContracts;
using SelbeLix.WAP.VConnect.Api.Utility;
using SelbeLix.ApiClient.DataContracts;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.Api.Engine;
using SelbeLix.WAP.VConnect.Common;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using SelbeLix.WAP.VConnect.Api.Controllers;
using SelbeLix.WAP.VConnect.Api.Service;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using Xunit;
using Subscription = SelbeLix.ApiClient.DataContracts.Subscription;
using static SelbeLix.Tests.VConnectApiHost;

namespace SelbeLix.Tests
{
    // The vConnect web API, its controllers hosted in-process through Web API's pipeline. The
    // app's own routes are hidden behind ResourceStringDecoder, so the tests give the pipeline a plain
    // {controller}/{action} route.
    public class VConnectApiTests
    {
        /// <summary>
        /// Host, database name, user and password for this class's own test database, used both for
        /// seeding and for the API's database scope.
        /// </summary>
        static readonly DatabaseSetting DbSetting = new DatabaseSetting("127.0.0.1", "selbelix_test_vconnect_api", "selbelix", "selbelix");

        /// <summary>
        /// Every call goes through VConnectTestDatabase.Create. Each test calls it first, so it
        /// starts from whatever state Create leaves the database in.
        /// </summary>
        static VConnectRepositoryFactory Factory() => VConnectTestDatabase.Create(DbSetting);

        /// <summary>
        /// Scope during which the hosted controllers work against this class's database. It ends
        /// when the returned object is disposed.
        /// </summary>
        static IDisposable UseDatabase() => VConnectApiHost.UseDatabase(DbSetting);

        [Fact]
        public void LongRunningJob_StatusFollowsTheJob()
        {
            // The job lives on the singleton service, which is why the controller can report on it
            // without any database seeding.
            var job = LongRunningJobsService.Instance.CreateNewJob("sub-jobs");
            LongRunningJobsService.Instance.UpdateProgress(job.JobId, 40);
            using (var client = Client())
            {
                // The job id goes into a query string, so it is escaped before being appended.
                var url = "test/LongRunningJobs/Status?subscriptionId=sub-jobs&jobId=" + Uri.EscapeDataString(job.JobId);
                var running = client.GetAsync(url).Result;
                Assert.Equal(HttpStatusCode.OK, running.StatusCode);
                var status = running.Content.ReadAsAsync<LongRunningJobStatus>().Result;
                Assert.False(status.IsComplete);
                Assert.Equal(40, status.ProgressPercentage);

                // The second update attaches a data object. Reading the status again shows both
                // the new percentage (40 to 80) and that object serialised into DataJson.
                LongRunningJobsService.Instance.UpdateProgress(job.JobId, 80, new { Vm = "vm-7" });
                status = client.GetAsync(url).Result.Content.ReadAsAsync<LongRunningJobStatus>().Result;
                Assert.Equal(80, status.ProgressPercentage);
                Assert.Contains("vm-7", status.DataJson);
            }
        }

        [Fact]
        public void AdminSettings_PutThenGetReturnsTheNewSettings()
        {
            using (var client = Client())
            {
                var put = client.PutAsJsonAsync("test/AdminSettings/UpdateAdminSettings", new AdminSettings { EndpointAddress = "https://127.0.0.1:30004", Username = "admin2", Password = "pw2" }).Result;
                // A successful PUT answers 204 No Content, with no body to read.
                Assert.Equal(HttpStatusCode.NoContent, put.StatusCode);
                var got = client.GetAsync("test/AdminSettings/GetAdminSettings").Result.Content.ReadAsAsync<AdminSettings>().Result;
                Assert.Equal("https://127.0.0.1:30004", got.EndpointAddress);
                Assert.Equal("admin2", got.Username);
                // The password sent in the PUT is not echoed back: the GET returns the endpoint
                // and user but leaves Password null.
                Assert.Null(got.Password);
            }
        }

        [Fact]
        public void DataStores_ListsTheConnectionsDatastoresFoundByTheUpdater()
        {
            var factory = Factory();
            // The same URL keys the simulated vSphere inventory and the connection's
            // HostServerUrl, so the updater finds this inventory for this connection.
            const string url = "https://127.0.0.1:18453/sdk";
            var inventory = global::VMware.Vim.VimInventory.For(url);
            // The datacenter is added at the root (null parent). Both datastores hang under its
            // MoRef, with free space 5000 and 700 bytes.
            var dc = inventory.Add(new global::VMware.Vim.Datacenter { Name = "DC-api" }, null);
            inventory.Add(new global::VMware.Vim.Datastore { Name = "ds-gold", Summary = new global::VMware.Vim.DatastoreSummary { FreeSpace = 5000 } }, dc.MoRef);
            inventory.Add(new global::VMware.Vim.Datastore { Name = "ds-bronze", Summary = new global::VMware.Vim.DatastoreSummary { FreeSpace = 700 } }, dc.MoRef);
            int connectionId;
            using (var repo = (VConnectDataContext)factory.Create())
            {
                var connection = new PlatformConnectionData { ConnectionName = "vc-api", ConnectionType = ConnectionTypeEnum.VCenter, IsEnabledForProvisioning = true, CreatedTime = DateTime.UtcNow, LastUpdatedTime = DateTime.UtcNow };
                connection.SetCustomProperty("HostServerUrl", url);
                connection.SetCustomProperty("UserName", "administrator@vsphere.local");
                connection.SetCustomProperty("Password", "secret");
                connection.SetCustomProperty("Datacenter", "DC-api");
                // Only ds-gold is named in the connection's Datastores property. That is what
                // later makes gold IsConfigured and bronze not.
                connection.SetCustomProperty("Datastores", "ds-gold");
                repo.PlatformConnections.Add(connection);
                repo.SaveChanges();
                // ConnectionId is only known after SaveChanges has stored the row.
                connectionId = connection.ConnectionId;
            }

            // A single synchronous run of the updater. The datastore list the API serves next is
            // what this run recorded.
            new DatastoreStatusUpdaterScheduledTask(factory).DoProcess();

            using (var client = Client())
            {
                var list = client.GetAsync("test/DataStores/Get?connectionId=" + connectionId).Result.Content.ReadAsAsync<List<SimpleClient.DataStoreSummaryInfo>>().Result;
                // Both datastores of the datacenter are listed (2), configured or not; the flag
                // tells them apart.
                Assert.Equal(2, list.Count);
                var gold = list.Find(d => d.Name == "ds-gold");
                Assert.True(gold.IsConfigured);
                Assert.Equal(5000, gold.FreespaceBytes);
                Assert.False(list.Find(d => d.Name == "ds-bronze").IsConfigured);
            }
        }

        [Fact]
        public void Config_AppSettingIsServedAndSecretsAreBlanked()
        {
            var factory = Factory();
            using (var repo = (VConnectDataContext)factory.Create())
            {
                // Both settings are stored in the Smtp group with the same false flag, so only the
                // key can make the API treat one of them differently.
                repo.AddOrUpdateAppSetting("Smtp", "ServerName", "127.0.0.1", false, "Admin");
                repo.AddOrUpdateAppSetting("Smtp", "SmtpPassword", "pw", false, "Admin");
            }
            using (UseDatabase())
            using (var client = Client())
            {
                var server = Read<SelbeLix.WAP.VConnect.ApiClient.DataContracts.AppSettingInfo>(client.GetAsync("test/Config/GetAppSetting?group=Smtp&key=ServerName").Result);
                Assert.Equal("127.0.0.1", server.Value);
                var password = Read<SelbeLix.WAP.VConnect.ApiClient.DataContracts.AppSettingInfo>(client.GetAsync("test/Config/GetAppSetting?group=Smtp&key=SmtpPassword").Result);
                // The key comes back but the value is null, although SmtpPassword was stored with
                // the same flag as ServerName.
                Assert.Equal("SmtpPassword", password.Key);
                Assert.Null(password.Value);
            }
        }

        [Fact]
        public void License_NewSubscriptionIsRefusedWithoutAnActivation()
        {
            // The returned factory is discarded; the call is made only for its effect on the
            // database before the API uses it.
            Factory();
            using (UseDatabase())
            using (var client = Client())
            {
                // Nothing here seeds a licence activation, so the 'Core' feature check refuses the
                // new subscription.
                var response = client.PostAsJsonAsync("test/WapSubscriptions/AddSubscription", new Subscription { SubscriptionId = "sub-unlicensed", AdminId = "tenant@example" }).Result;
                Assert.False(response.IsSuccessStatusCode);
                Assert.Contains("The feature 'Core' is not licensed", response.Content.ReadAsStringAsync().Result);
                // The refusal happens before anything is stored: the subscription list stays
                // empty.
                Assert.Empty(Read<List<Subscription>>(client.GetAsync("test/WapSubscriptions/GetSubscriptionList").Result));
            }
        }

        [Fact]
        public void WapQuota_UpdateQuotaSetsTheSubscriptionsQuotas()
        {
            var factory = Factory();
            using (var repo = (VConnectDataContext)factory.Create())
            {
                // A plain subscription row with no quotas of its own, for the batch to update.
                repo.Subscriptions.Add(new SubscriptionData { SubscriptionId = "sub-quota", SubscriptionName = "Gold", AdminId = "tenant@example", CreatedTime = DateTime.UtcNow, UpdatedTime = DateTime.UtcNow, QuotaUpdatedTime = DateTime.UtcNow, DeletedTime = DateTime.UtcNow });
                repo.SaveChanges();
            }
            using (UseDatabase())
            using (var client = Client())
            {
                // Quota values travel as strings ("8", "16384") and are read back from the row as
                // the integers 8 and 16384.
                var batch = new QuotaUpdateBatch
                {
                    SubscriptionIdsToUpdate = new List<string> { "sub-quota" },
                    BaseQuota = new ServiceQuotaSettingList { new ServiceQuotaSetting { Key = "Cores", Value = "8" }, new ServiceQuotaSetting { Key = "MemoryMB", Value = "16384" } }
                };
                var result = Read<Microsoft.WindowsAzurePack.Samples.DataContracts.QuotaUpdateResultBatch>(client.PutAsJsonAsync("test/WapQuota/UpdateQuota", batch).Result);
                // The result names each subscription the batch updated, here just the one.
                Assert.Equal(new[] { "sub-quota" }, result.UpdatedSubscriptionIds);
            }
            using (var repo = (VConnectDataContext)factory.Create())
            {
                // A new context reads the row, so the values checked are what the API saved, not
                // an entity cached by the seeding context.
                var sub = repo.Subscriptions.Single(x => x.SubscriptionId == "sub-quota");
                Assert.Equal(8, sub.CoresQuota);
                Assert.Equal(16384, sub.MemoryMBQuota);
            }
        }

        // A named quota saved without networks or backups (lists left out) is set on its subscription,
        // also when it lists a connection that has been removed; an unknown plan name is not found.
        [Fact]
        public void NamedQuotas_APlanWithoutNetworksOrBackupsIsSetOnItsSubscription()
        {
            var factory = Factory();
            int connectionId;
            using (var repo = (VConnectDataContext)factory.Create())
            {
                repo.Subscriptions.Add(new SubscriptionData { SubscriptionId = "sub-plan", SubscriptionName = "Planned", AdminId = "tenant@example", CreatedTime = DateTime.UtcNow, UpdatedTime = DateTime.UtcNow, QuotaUpdatedTime = DateTime.UtcNow, DeletedTime = DateTime.UtcNow });
                var connection = new PlatformConnectionData { ConnectionName = "aws-plan", ConnectionType = ConnectionTypeEnum.Aws, IsAllowManagement = true, CreatedTime = DateTime.UtcNow, LastUpdatedTime = DateTime.UtcNow };
                repo.PlatformConnections.Add(connection);
                var quota = new SelbeLix.WAP.VConnect.Api.Data.Quota.QuotaData { Name = "Gold", Version = "1" };
                repo.Quotas.Add(quota);
                // The first save assigns quota.Id, which the SubscriptionQuotas link below needs.
                repo.SaveChanges();
                repo.SubscriptionQuotas.Add(new SelbeLix.WAP.VConnect.Api.Data.Quota.SubscriptionQuotas { SubscriptionId = "sub-plan", QuotaId = quota.Id });
                repo.SaveChanges();
                connectionId = connection.ConnectionId;
            }
            using (UseDatabase())
            using (var client = Client())
            {
                // connectionId + 1000 matches no seeded connection. The plan carries only a Cores
                // value of 4 and no network or backup lists.
                var plan = new SelbeLix.WAP.VConnect.DataContracts.Quota.QuotaIn { Name = "Gold", ConnectionIds = new List<int> { connectionId, connectionId + 1000 }, QuotaValues = new List<SelbeLix.WAP.VConnect.DataContracts.Quota.QuotaValueIn> { new SelbeLix.WAP.VConnect.DataContracts.Quota.QuotaValueIn { Id = "Cores", Value = 4 } } };
                // The response is read only so that a failing call surfaces here; its contents are
                // not checked.
                Read<SelbeLix.WAP.VConnect.DataContracts.Quota.QuotaOut>(client.PostAsJsonAsync("test/NamedQuotas/CreateOrUpdateQuota", plan).Result);
                // No quota named Silver exists, so the lookup answers null rather than an error.
                Assert.Null(Read<SelbeLix.WAP.VConnect.DataContracts.Quota.QuotaOut>(client.GetAsync("test/NamedQuotas/GetQuota?quotaName=Silver").Result));
            }
            using (var repo = (VConnectDataContext)factory.Create())
                Assert.Equal(4, repo.Subscriptions.Single(x => x.SubscriptionId == "sub-plan").CoresQuota);
        }

        [Fact]
        public void Usage_RecordsAreServedInBatchesAfterTheLastId()
        {
            var factory = Factory();
            using (var repo = (VConnectDataContext)factory.Create())
            {
                // Three records for hours 1 to 3 of the same day (vm-1 to vm-3), each with one
                // VMName property and one Cores resource.
                for (var i = 1; i <= 3; i++)
                {
                    repo.UsageRecords.Add(new UsageRecordData
                    {
                        ResourceId = "vm-" + i, ExternalRecordId = "vm-" + i, SubscriptionId = "sub-usage", ServiceType = "VirtualMachine",
                        StartTime = new DateTime(2026, 12, 1, i, 0, 0), EndTime = new DateTime(2026, 12, 1, i, 59, 59),
                        Properties = new List<UsageRecordProperty> { new UsageRecordProperty("VMName", "web0" + i) },
                        Resources = new List<UsageRecordResource> { new UsageRecordResource("Cores", "2") }
                    });
                }
                repo.SaveChanges();
            }
            using (UseDatabase())
            using (var client = Client())
            {
                // Without lastID the first batch holds the first two records, vm-1 and vm-2, in
                // that order.
                var first = Read<UsageRecordList>(client.GetAsync("test/Usage/usage?batchSize=2").Result);
                Assert.Equal(new[] { "vm-1", "vm-2" }, first.Select(r => r.ResourceId));
                Assert.Equal("web01", first[0].Properties["VMName"]);
                Assert.Equal("2", first[0].Resources["Cores"]);
                // Passing the EventId of the last record served (vm-2) as lastID continues after
                // it. With batch size 2, only vm-3 remains.
                var rest = Read<UsageRecordList>(client.GetAsync("test/Usage/usage?batchSize=2&lastID=" + first[1].EventId).Result);
                Assert.Equal("vm-3", Assert.Single(rest).ResourceId);
            }
        }

        [Fact]
        public void Backups_ConnectionsSchedulesOfSubscriptionsWithABackupQuota()
        {
            var factory = Factory();
            using (var repo = (VConnectDataContext)factory.Create())
            {
                // TotalBackupJobsQuota of 5 gives the subscription a backup quota.
                repo.Subscriptions.Add(new SubscriptionData { SubscriptionId = "sub-backup", SubscriptionName = "Backed", TotalBackupJobsQuota = 5, CreatedTime = DateTime.UtcNow, UpdatedTime = DateTime.UtcNow, QuotaUpdatedTime = DateTime.UtcNow, DeletedTime = DateTime.UtcNow });
                var group = new SelbeLix.WAP.VConnect.Persistence.Sql.Data.ResourceGroups.ResourceGroupData { SubscriptionId = "sub-backup", Name = "rg", CreatedTime = DateTime.UtcNow, LastUpdatedTime = DateTime.UtcNow };
                repo.ResourceGroups.Add(group);
                // A BackupSchedule resource config for connection id 42 (no connection row is
                // seeded with that id), linked to the subscription's resource group.
                repo.ResourceConfigs.Add(new SelbeLix.WAP.VConnect.Api.Data.ResourceConfigs.ResourceConfigData { SubscriptionId = "sub-backup", ConnectionId = 42, ConnectionType = ConnectionTypeEnum.Veeam, ResourceName = "nightly", ResourceType = ResourceConfigType.BackupSchedule, CreateTime = DateTime.UtcNow, LastConfigUpdatedTime = DateTime.UtcNow, LastOperationTime = DateTime.UtcNow, CurrentState = ResourceConfigState.Created, DesiredState = ResourceConfigState.Created, OperationStatus = ResourceConfigOperationStatus.CreateInProgress, ResourceGroup = group });
                repo.SaveChanges();
            }
            using (UseDatabase())
            using (var client = Client())
            {
                // Asking for connection 42 returns exactly this schedule, its Name taken from
                // ResourceName and its SubscriptionId from the config.
                var schedule = Assert.Single(Read<List<SelbeLix.WAP.VConnect.ApiClient.DataContracts.Backups.BackupScheduleOut>>(client.GetAsync("test/Backups/GetConnectionBackupSchedules?connectionId=42").Result));
                Assert.Equal("nightly", schedule.Name);
                Assert.Equal("sub-backup", schedule.SubscriptionId);
            }
        }

        [Fact]
        public void VM_ComputeInstanceSizesAreListed()
        {
            var factory = Factory();
            using (var repo = (VConnectDataContext)factory.Create())
            {
                // An enabled 4-core, 8192 MB size added alongside any sizes already in the
                // database.
                repo.ComputeInstances.Add(new ComputeInstanceData { Name = "api-medium", Category = "General", CPUCores = 4, MemoryMB = 8192, IsEnabled = true, CreatedDate = DateTime.UtcNow, UpdatedDate = DateTime.UtcNow });
                repo.SaveChanges();
            }
            using (UseDatabase())
            using (var client = Client())
            {
                var sizes = Read<List<SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM.ComputeInstanceOut>>(client.GetAsync("test/VM/GetComputeInstances").Result);
                // Other sizes may be listed as well, so the check looks for this name rather than
                // counting.
                Assert.Contains(sizes, c => c.Name == "api-medium");
            }
        }
    }
}
