using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api;
using SelbeLix.WAP.VConnect.Api.Controllers;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.Api.Utility;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts.VM;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.Common;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using Xunit;
using static SelbeLix.Tests.VConnectApiHost;

namespace SelbeLix.Tests
{
    // The vConnect API's tenant controller (TenantController on AdminTenantCommonController) through Web
    // API's pipeline, as VConnectApiTests hosts the app's controllers; own database selbelix_test_vconnect_tenant.
    public class VConnectTenantApiTests
    {
        static readonly DatabaseSetting DbSetting = new DatabaseSetting("127.0.0.1", "selbelix_test_vconnect_tenant", "selbelix", "selbelix");

        static IDisposable UseDatabase() => VConnectApiHost.UseDatabase(DbSetting);

        // A tenant's VM on a vCenter connection (the stand-in's address), created and running.
        // A tenant's subscription with one created VM on a vCenter connection (this class's own unless one is given).
        internal static int SeedVm(VConnectRepositoryFactory factory, string subscriptionId, string vmName, PlatformConnectionData connection = null)
        {
            using (var repo = (VConnectDataContext)factory.Create())
            {
                if (connection == null)
                {
                    connection = new PlatformConnectionData { ConnectionName = "vc-tenant", ConnectionType = ConnectionTypeEnum.VCenter, CreatedTime = DateTime.UtcNow, LastUpdatedTime = DateTime.UtcNow };
                    connection.SetCustomProperty("HostServerUrl", "https://127.0.0.1:18471/sdk");
                }
                repo.PlatformConnections.Add(connection);
                repo.Subscriptions.Add(new SubscriptionData { SubscriptionId = subscriptionId, SubscriptionName = "Tenant", AdminId = "tenant@example.test", CreatedTime = DateTime.UtcNow, UpdatedTime = DateTime.UtcNow, QuotaUpdatedTime = DateTime.UtcNow, DeletedTime = DateTime.UtcNow });
                repo.SaveChanges();
                var size = repo.AddComputeInstance(new ComputeInstanceInput { Name = "Small", Category = "General", CPUCores = 1, MemoryMB = 2048, IsEnabled = true });
                var vm = new VMConfigData
                {
                    SubscriptionId = subscriptionId, VMName = vmName, ConnectionId = connection.ConnectionId, ConnectionType = ConnectionTypeEnum.VCenter, ComputeInstanceId = size.Id,
                    CurrentState = ResourceConfigState.Created, DesiredState = ResourceConfigState.Created, OperationStatus = ResourceConfigOperationStatus.Succeeded,
                    CreateTime = DateTime.UtcNow, LastConfigUpdatedTime = DateTime.UtcNow, LastOperationTime = DateTime.UtcNow
                };
                repo.VMConfigDatas.Add(vm);
                repo.SaveChanges();
                return vm.Id;
            }
        }

        [Fact]
        public void VMPowerOff_IsRefusedWithoutALicence_AndTheVMIsLeftAsItWas()
        {
            var factory = VConnectTestDatabase.Create(DbSetting);
            var vmId = SeedVm(factory, "sub-power", "app01");
            using (UseDatabase())
            using (var client = Client())
            {
                var response = client.PostAsJsonAsync("test/Tenant/VMPowerOperation?subscriptionId=sub-power", new VMOperationInput { SubscriptionId = "sub-power", VMConfigId = vmId, Operation = "PowerOff" }).Result;
                Assert.False(response.IsSuccessStatusCode);
                Assert.Contains("No valid product licence is activated.", response.Content.ReadAsStringAsync().Result);
            }
            using (var repo = (VConnectDataContext)factory.Create())
            {
                var vm = repo.VMConfigDatas.Single(v => v.Id == vmId);
                Assert.Equal(ResourceConfigOperationStatus.Succeeded, vm.OperationStatus);
                Assert.Equal(ResourceConfigState.Created, vm.DesiredState);
            }
        }

        [Fact]
        public void RenewVMExpiration_MovesTheExpiryDateOnAndResetsTheNotices()
        {
            var factory = VConnectTestDatabase.Create(DbSetting);
            var vmId = SeedVm(factory, "sub-renew", "app02");
            var expiry = new DateTime(2027, 1, 15, 10, 0, 0);
            using (var repo = (VConnectDataContext)factory.Create())
            {
                var vm = repo.VMConfigDatas.Single(v => v.Id == vmId);
                vm.SetCustomProperty("VMExpiryDate", expiry.ToString());
                vm.SetCustomProperty("IsVMExpired", "True");
                repo.SaveChanges();
            }
            using (UseDatabase())
            using (var client = Client())
            {
                var response = client.PostAsJsonAsync("test/Tenant/RenewVMExpirationPeriod?subscriptionId=sub-renew", new RenewVMExpirationInput { SubscriptionId = "sub-renew", VmConfigDataId = vmId, ExtendExpirationMonths = 2 }).Result;
                Assert.True(response.IsSuccessStatusCode, response.Content.ReadAsStringAsync().Result);
            }
            using (var repo = (VConnectDataContext)factory.Create())
            {
                var vm = repo.VMConfigDatas.Single(v => v.Id == vmId);
                Assert.Equal(expiry.AddMonths(2), Convert.ToDateTime(vm.GetCustomProperty("VMExpiryDate")));
                Assert.Equal("False", vm.GetCustomProperty("IsVMExpired"));
            }
        }

        // A VM without a duplicate stays; of two with one name, the one vCenter's sync did not find goes.
        [Fact]
        public void RemoveDuplicateVcenterVms_KeepsAVMWithoutADuplicate()
        {
            var factory = VConnectTestDatabase.Create(DbSetting);
            var loneId = SeedVm(factory, "sub-dup", "app03");
            int staleId, foundId;
            using (var repo = (VConnectDataContext)factory.Create())
            {
                var lone = repo.VMConfigDatas.Single(v => v.Id == loneId);
                VMConfigData Copy(string uniqueId) => repo.VMConfigDatas.Add(new VMConfigData { SubscriptionId = "sub-dup", VMName = "app04", UniqueId = uniqueId, ConnectionId = lone.ConnectionId, ConnectionType = lone.ConnectionType, ComputeInstanceId = lone.ComputeInstanceId,
                    CurrentState = ResourceConfigState.Created, DesiredState = ResourceConfigState.Created, OperationStatus = ResourceConfigOperationStatus.Succeeded, CreateTime = DateTime.UtcNow, LastConfigUpdatedTime = DateTime.UtcNow, LastOperationTime = DateTime.UtcNow });
                var stale = Copy(null);
                var found = Copy("vm-104");
                repo.SaveChanges();
                staleId = stale.Id;
                foundId = found.Id;
            }
            using (UseDatabase())
            using (var client = Client())
            {
                var response = client.DeleteAsync("test/Tenant/RemoveDuplicateVcenterVmsForSubscription?subscriptionId=sub-dup").Result;
                Assert.True(response.IsSuccessStatusCode, response.Content?.ReadAsStringAsync().Result);
            }
            using (var repo = (VConnectDataContext)factory.Create())
            {
                Assert.Equal(ResourceConfigState.Created, repo.VMConfigDatas.Single(v => v.Id == loneId).CurrentState);
                Assert.Equal(ResourceConfigState.Deleted, repo.VMConfigDatas.Single(v => v.Id == staleId).CurrentState);
                Assert.Equal(ResourceConfigState.Created, repo.VMConfigDatas.Single(v => v.Id == foundId).CurrentState);
            }
        }

        [Fact]
        public void VMDeploymentRequest_IsRefusedWithoutALicence_AndNothingIsQueued()
        {
            var factory = VConnectTestDatabase.Create(DbSetting);
            using (UseDatabase())
            using (var client = Client())
            {
                var response = client.PostAsJsonAsync("test/Tenant/CreateVmDeploymentRequest?subscriptionId=sub-request", new CreateDeploymentRequestInput { Name = "web-farm" }).Result;
                Assert.False(response.IsSuccessStatusCode);
                Assert.Contains("No valid product licence is activated.", response.Content.ReadAsStringAsync().Result);
            }
            using (var repo = (VConnectDataContext)factory.Create())
                Assert.Empty(repo.DeploymentRequests.ToList());
        }

        // ValidateVMName (TenantController.VirtualMachines) on an AWS connection, whose in-use check reads only the database: the
        // name goes to the pre-validate script that the additional settings name (a file in the scripts folder), which
        // refuses it and offers another.
        [Fact]
        public void ValidateVMName_TheConfiguredPreValidateScriptRefusesTheName()
        {
            var factory = VConnectTestDatabase.Create(DbSetting);
            var scripts = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(scripts);
            File.WriteAllText(Path.Combine(scripts, "name.ps1"), "[pscustomobject]@{ IsSuccess = $true; Message = 'Names start with web-'; MessageDetails = 'checked'; Details = [pscustomobject]@{ IsValid = @(VMName).StartsWith('web-'); AlternateVmNamesCsv = 'web-' + @(VMName) } }");
            int connectionId;
            using (var repo = (VConnectDataContext)factory.Create())
            {
                repo.AddOrUpdateAppSetting("AdditionalSettings", "ScriptsFolder", scripts, false);
                repo.AddOrUpdateAppSetting("AdditionalSettings", "PreValidateVmNameScript", "name.ps1", false);
                var connection = new PlatformConnectionData { ConnectionName = "aws-name", ConnectionType = ConnectionTypeEnum.Aws, CreatedTime = DateTime.UtcNow, LastUpdatedTime = DateTime.UtcNow };
                connection.SetCustomProperty("RegionName", "USEast1");
                repo.PlatformConnections.Add(connection);
                repo.Subscriptions.Add(new SubscriptionData { SubscriptionId = "sub-name", SubscriptionName = "Tenant", AdminId = "tenant@example.test", CreatedTime = DateTime.UtcNow, UpdatedTime = DateTime.UtcNow, QuotaUpdatedTime = DateTime.UtcNow, DeletedTime = DateTime.UtcNow });
                repo.SaveChanges();
                connectionId = connection.ConnectionId;
            }
            using (UseDatabase())
            using (var client = Client())
            {
                var result = Read<VMNameValidationOut>(client.PostAsJsonAsync("test/Tenant/ValidateVMName?subscriptionId=sub-name", new ValidateVMNameInput { VMName = "db1", SubscriptionId = "sub-name", ConnectionId = connectionId }).Result);
                Assert.False(result.IsValid);
                Assert.Equal("web-db1", result.AlternateVmNamesCsv);
                Assert.Equal("Names start with web-", result.Message);
            }
            Directory.Delete(scripts, true);
        }
    }
}
