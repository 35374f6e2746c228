/*
 * Tests the tenant endpoints that list deployment requests and count requests and deployments,
 * sent over HTTP through the Web API host from VConnectApiHost. Each HTTP test seeds a
 * subscription with one resource group plus requests or deployments, then enters SignedIn before
 * opening a Client and reads the JSON reply with Read. SignedIn fills the permission cache before
 * the request is made. The last test calls the permission cache manager directly, with no database
 * or HTTP.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.Principal;
using System.Web;
using SelbeLix.Operations.Common;
using SelbeLix.Operations.Persistence.Sql;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.Common.Permissions;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.Persistence.Sql.Data.ResourceGroups;
using SelbeLix.WAP.VConnect.DataContracts.Roles;
using SelbeLix.WAP.VConnect.DataContracts.ServiceRequests;
using Xunit;
using static SelbeLix.Tests.VConnectApiHost;

namespace SelbeLix.Tests
{
    // The tenant's deployment requests and their counts through TenantController (its .DeploymentRequests, .ServiceRequestListAndUserGroups
    // parts) in Web API's pipeline, as VConnectTenantApiTests hosts it; own database
    // selbelix_test_vconnect_tenant_deployments. Neither listing checks the licence (no licence here).
    public class VConnectTenantDeploymentsApiTests
    {
        /// <summary>
        /// Host, database name, user and password shared by every test in this class.
        /// </summary>
        static readonly DatabaseSetting DbSetting = new DatabaseSetting("127.0.0.1", "selbelix_test_vconnect_tenant_deployments", "selbelix", "selbelix");

        // The request signed in as the given tenant user (the app's authentication sets both). The user's
        // permissions (no role on any resource group) are put in the app's permission cache: read from
        // the database, their query's Include paths are hidden strings, which stay undecoded.
        static IDisposable SignedIn(string userId)
        {
            // The tenant user sent with the request; the principal set below carries the same id
            // and the Tenant role.
            var user = new ConnectedUserInfo(userId, new[] { "Tenant" });
            // An empty identity list records that the user holds no role on any resource group.
            TenantUserPermissionsCacheManager.Update(user, new List<UserIdentityInfo>());
            var request = VConnectApiHost.UseDatabase(DbSetting, user);
            HttpContext.Current.User = new GenericPrincipal(new GenericIdentity(userId), new[] { "Tenant" });
            // Disposing the returned value disposes the request scope that UseDatabase opened.
            return request;
        }

        // A tenant subscription with one resource group, saved; the group is returned.
        static ResourceGroupData SubscriptionWithGroup(VConnectDataContext repo, string subscriptionId, string adminId, string groupName)
        {
            // AdminId marks adminId as the subscription's administrator, which is why that user
            // sees every open request.
            repo.Subscriptions.Add(new SubscriptionData { SubscriptionId = subscriptionId, SubscriptionName = "Tenant", AdminId = adminId, CreatedTime = DateTime.UtcNow, UpdatedTime = DateTime.UtcNow, QuotaUpdatedTime = DateTime.UtcNow, DeletedTime = DateTime.UtcNow });
            var group = new ResourceGroupData { SubscriptionId = subscriptionId, Name = groupName, CreatedTime = DateTime.UtcNow, LastUpdatedTime = DateTime.UtcNow };
            repo.ResourceGroups.Add(group);
            repo.SaveChanges();
            return group;
        }

        /// <summary>
        /// Builds an unsaved request of type DeploymentRequest with an empty JSON template,
        /// timestamped with the current UTC time.
        /// </summary>
        static DeploymentRequestData Request(ResourceGroupData group, string name, string createdBy, DeploymentRequestStatus status) =>
            new DeploymentRequestData { Name = name, DeploymentTemplateJson = "{}", SubscriptionId = group.SubscriptionId, ResourceGroupId = group.Id, Type = RequestType.DeploymentRequest, CreatedBy = createdBy, CreatedDateTime = DateTime.UtcNow, Status = status };

        [Fact]
        public void GetDeploymentRequests_ListsTheUsersOpenRequests_NotOthersNorDeployedOnes()
        {
            var factory = VConnectTestDatabase.Create(DbSetting);
            using (var repo = (VConnectDataContext)factory.Create())
            {
                // The requests' resource group, on which the users have no role.
                var group = SubscriptionWithGroup(repo, "sub-dr", "admin@dr.test", "web-rg");
                // The requests' default custom parameters: none (the app's seed stores the setting empty).
                repo.AppSettings.Add(new AppSettingData { Group = "DeploymentRequestSettingsGroup", Key = "DeploymentRequestDefaultCustomParams", Value = "", LastUpdatedTime = DateTime.UtcNow });
                // Alice's open request, the only one she should see.
                repo.DeploymentRequests.Add(Request(group, "web", "alice@dr.test", DeploymentRequestStatus.WaitingForApproval));
                // Bob's open request, hidden from Alice because she did not create it.
                repo.DeploymentRequests.Add(Request(group, "db", "bob@dr.test", DeploymentRequestStatus.WaitingForApproval));
                // Alice's deployed request, hidden because it is no longer open.
                repo.DeploymentRequests.Add(Request(group, "old", "alice@dr.test", DeploymentRequestStatus.DeployedSuccessfully));
                repo.SaveChanges();
            }
            using (SignedIn("alice@dr.test"))
            using (var client = Client())
            {
                // The user id is passed in the query string as well as being the signed-in user.
                var requests = Read<List<DeploymentRequestInfoOut>>(client.GetAsync("test/Tenant/GetDeploymentRequests?subscriptionId=sub-dr&userId=alice@dr.test").Result);
                var request = Assert.Single(requests);
                Assert.Equal("web", request.Name);
                // The status comes back as the enum's name in a string.
                Assert.Equal("WaitingForApproval", request.Status);
                // The group name is looked up from the request's ResourceGroupId.
                Assert.Equal("web-rg", request.ResourceGroupName);
            }
            // The subscription's administrator sees every open request, newest first.
            using (SignedIn("admin@dr.test"))
            using (var client = Client())
            {
                // The administrator's listing includes Bob's request too, but still leaves out the
                // deployed one.
                var requests = Read<List<DeploymentRequestInfoOut>>(client.GetAsync("test/Tenant/GetDeploymentRequests?subscriptionId=sub-dr&userId=admin@dr.test").Result);
                // db was built after web, so its CreatedDateTime is no earlier, which puts it
                // first in the newest-first order.
                Assert.Equal(new[] { "db", "web" }, requests.Select(r => r.Name));
            }
        }

        // GetDeploymentRequestData lists the requests of the status asked for; asked for deployments, requests (which
        // carry no deployment name) match none, rather than failing.
        [Fact]
        public void GetDeploymentRequestData_ListsTheRequestsOfTheAskedStatus()
        {
            var factory = VConnectTestDatabase.Create(DbSetting);
            using (var repo = (VConnectDataContext)factory.Create())
            {
                var group = SubscriptionWithGroup(repo, "sub-data", "admin@data.test", "rg");
                repo.AppSettings.Add(new AppSettingData { Group = "DeploymentRequestSettingsGroup", Key = "DeploymentRequestDefaultCustomParams", Value = "", LastUpdatedTime = DateTime.UtcNow });
                repo.DeploymentRequests.Add(Request(group, "web", "alice@data.test", DeploymentRequestStatus.WaitingForApproval));
                repo.DeploymentRequests.Add(Request(group, "old", "alice@data.test", DeploymentRequestStatus.DeployedSuccessfully));
                // A succeeded deployment scoped to the subscription, so that asking for Succeeded
                // deployments has a real row that could match.
                repo.Deployments.Add(new DeploymentData { DeploymentName = "d", OwnerId = "sub-data", OwnerEmailId = "alice@data.test", ResourceType = ProvisioningResourceRepository.ResourceTypeScopeSubscription, ResourceId = "sub-data", CreatedOn = DateTime.UtcNow, Status = DeploymentStatus.Succeeded });
                repo.SaveChanges();
            }
            using (SignedIn("alice@data.test"))
            using (var client = Client())
            {
                // The lowercase operation type "deployment" together with a request status returns
                // the matching requests.
                var waiting = Read<List<DeploymentRequestInfoOut>>(client.PostAsJsonAsync("test/Tenant/GetDeploymentRequestData?subscriptionId=sub-data", new GetDeploymentInput { OperationType = "deployment", DeploymentStatus = "WaitingForApproval" }).Result);
                Assert.Equal("web", Assert.Single(waiting).Name);
                // Neither the succeeded deployment nor the DeployedSuccessfully request appears.
                Assert.Empty(Read<List<DeploymentRequestInfoOut>>(client.PostAsJsonAsync("test/Tenant/GetDeploymentRequestData?subscriptionId=sub-data", new GetDeploymentInput { OperationType = "Deployments", DeploymentStatus = "Succeeded" }).Result));
            }
        }

        [Fact]
        public void GetServiceRequestsCount_CountsTheRequestsAndThisWeeksRunningAndFailedDeployments()
        {
            var factory = VConnectTestDatabase.Create(DbSetting);
            using (var repo = (VConnectDataContext)factory.Create())
            {
                var group = SubscriptionWithGroup(repo, "sub-count", "admin@count.test", "rg");
                // Two requests of different statuses; both are counted.
                repo.DeploymentRequests.Add(Request(group, "web", "alice@count.test", DeploymentRequestStatus.WaitingForApproval));
                repo.DeploymentRequests.Add(Request(group, "db", "alice@count.test", DeploymentRequestStatus.DeployedSuccessfully));
                // Local helper that builds a deployment created daysAgo days before now.
                DeploymentData Deployment(string owner, DeploymentStatus status, int daysAgo) =>
                    new DeploymentData { DeploymentName = "d", OwnerId = owner, OwnerEmailId = "alice@count.test", ResourceType = ProvisioningResourceRepository.ResourceTypeScopeSubscription, ResourceId = owner, CreatedOn = DateTime.UtcNow.AddDays(-daysAgo), Status = status };
                repo.Deployments.Add(Deployment("sub-count", DeploymentStatus.Running, 1));
                // Counted as failed, since it was created 2 days ago.
                repo.Deployments.Add(Deployment("sub-count", DeploymentStatus.Failed, 2));
                // Not counted, since it was created 10 days ago.
                repo.Deployments.Add(Deployment("sub-count", DeploymentStatus.Failed, 10));
                // Running, but owned by another subscription, so it is left out of sub-count's
                // figures.
                repo.Deployments.Add(Deployment("sub-other", DeploymentStatus.Running, 1));
                repo.SaveChanges();
            }
            using (SignedIn("alice@count.test"))
            using (var client = Client())
            {
                // No DeploymentRequestDefaultCustomParams setting is seeded here, unlike in the
                // listing tests.
                var count = Read<ServiceRequestsCount>(client.GetAsync("test/Tenant/GetServiceRequestsCount?subscriptionId=sub-count").Result);
                // Both requests are counted, whatever their status.
                Assert.Equal(2, count.DeploymentRequestCount);
                Assert.Equal(1, count.RunningDeploymentsCount);
                // Of the two failed deployments, only the 2-day-old one is counted.
                Assert.Equal(1, count.FailedDeploymentsCount);
            }
        }

        // A role of the default group (the group of every user) set on a resource group drops every cached
        // user's permissions, also of users who held no role there yet, so their next request reads them again.
        [Fact]
        public void DefaultGroupRoleOnAResourceGroup_DropsEveryCachedUsersPermissions()
        {
            var user = new ConnectedUserInfo("bob@cache.test", new[] { "Tenant" });
            // Bob's permissions are cached with no roles.
            TenantUserPermissionsCacheManager.Update(user, new List<UserIdentityInfo>());
            // Assigning the default group a role on resource group 7 is enough to clear the cache,
            // even though Bob holds no role there.
            TenantUserPermissionsCacheManager.OnUpdateResourceGroup(new List<UserIdentityResourceGroupRoleInfo> { new UserIdentityResourceGroupRoleInfo { Identity = SelbeLix.WAP.VConnect.Api.Consts.DefaultGroupName, IdentityType = IdentityType.Role, ResourceGroupId = 7 } });
            Assert.Null(TenantUserPermissionsCacheManager.Get(user));
        }
    }
}
