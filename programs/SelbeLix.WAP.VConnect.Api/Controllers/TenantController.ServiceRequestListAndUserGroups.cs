/*
 * Tenant endpoints for reading service request commands and counts, and for listing, creating and
 * updating user groups within a subscription. Each action opens a data context from GetDataContext
 * for its own duration. The user group actions require the UserGroup license feature, and writes
 * pass RequireSubscriptionAdmin and ValidateGroupNameAvailable before touching the database.
 * Creating or updating a group invalidates the cached GetUserGroups output. An update also
 * notifies TenantUserPermissionsCacheManager when members change or when a resource group role
 * refers to the group.
 */
using System;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.Api.Service;
using SelbeLix.WAP.VConnect.Api.Service.Misc;
using SelbeLix.Api;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.Common;
using SelbeLix.WAP.VConnect.DataContracts;
using System.Collections.Generic;
using SelbeLix.WAP.VConnect.DataContracts.Deployments;
using SelbeLix.WAP.VConnect.DataContracts.ServiceRequests;
using SelbeLix.WAP.VConnect.Api.License;
using SelbeLix.WAP.VConnect.Common.Permissions;
using SelbeLix.WAP.VConnect.DataContracts.Roles;
using WebAPI.OutputCache;
using System.Linq;
using System.Collections.Concurrent;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.DataContracts.UserGroups;
using SelbeLix.Operations.Common;

namespace SelbeLix.WAP.VConnect.Api.Controllers
{
    public sealed partial class TenantController : AdminTenantCommonController
    {
        /// <summary>
        /// Returns null when the command id is unknown. Otherwise it returns the mapped command
        /// with its custom command parameter definitions attached.
        /// </summary>
        [HttpGet]
        public ResourceCommandOut GetServiceRequestCommand(string subscriptionId, int commandId)
        {
            using (VConnectDataContext db = GetDataContext())
            {
                IResourceCommandData resourceCommand = db.GetResourceCommand(commandId);
                if (resourceCommand == null)
                    return null;

                ResourceCommandOut res = VirtualMachineInfoMapper.MapResourceCommandFromDb(resourceCommand);
                var paramDef = VMService.GetVMCustomCommandParameters(commandId, true);
                res.ParamDef = paramDef;
                return res;
            }
        }

        [HttpGet]
        [ActionName("GetServiceRequests")]
        public List<DeploymentRequestInfoOut> GetServiceRequests(string subscriptionId, string userId)
        {
            // Status is held as text, so closed requests are dropped by comparing against the name
            // of the enum member.
            return GetDeploymentRequests(subscriptionId, userId).Where(p => p.Status != DeploymentRequestStatus.Closed.ToString()).ToList();
        }

        [HttpGet]
        [ActionName("GetServiceRequestsCount")]
        public ServiceRequestsCount GetServiceRequestsCount(string subscriptionId)
        {
            using (var db = GetDataContext())
            {
                // The cutoff is seven days before now. Running and failed deployments count only
                // if created at or after it, while the deployment request count has no time limit.
                DateTime moreThanWeek = DateTime.UtcNow.AddDays(-7);

                int deploymentRequestCount = db.DeploymentRequests.Count(p => p.SubscriptionId == subscriptionId);

                int runningDeploymentsCount = db.Deployments.Count(p =>
                p.OwnerId == subscriptionId && p.CreatedOn >= moreThanWeek && p.Status == DeploymentStatus.Running);

                int failedDeploymentsCount = db.Deployments.Count(p =>
                p.OwnerId == subscriptionId && p.CreatedOn >= moreThanWeek && p.Status == DeploymentStatus.Failed);

                return new ServiceRequestsCount
                {
                    DeploymentRequestCount = deploymentRequestCount,
                    RunningDeploymentsCount = runningDeploymentsCount,
                    FailedDeploymentsCount = failedDeploymentsCount
                };
            }
        }

        /// <summary>
        /// Returns the non-deleted subscriptions whose ids appear in subscriptions, so
        /// subscriptions must not be null.
        /// </summary>
        [HttpPost]
        public CreateUserGroupOptions GetCreateUserGroupOptions(string subscriptionId, List<string> subscriptions)
        {
            using (var db = GetDataContext())
            {
                // ToList ends the database query, so the id filter runs in memory over every
                // non-deleted subscription, and List.Contains matches ids exactly and
                // case-sensitively.
                var subscriptionInfos = db.Subscriptions
                    .Where(p => !p.IsDeleted)
                    .ToList()
                    .Where(p => subscriptions.Contains(p.SubscriptionId))
                    .Select(p => new SubscriptionInfo(p))
                    .ToList();
                CreateUserGroupOptions options = new CreateUserGroupOptions
                {
                    Subscriptions = subscriptionInfos
                };

                return options;
            }
        }


        /// <summary>
        /// Returns null when the repository database setting is invalid. It returns an empty list
        /// when the current user is not an admin of subscriptionId.
        /// </summary>
        [HttpGet]
        [CacheOutput(ServerTimeSpan = 0)]
        public List<UserGroupInfo> GetUserGroups(string subscriptionId, string userId)
        {
            VConnectLicenseManager.CheckLicenseViolations(null);
            VConnectLicenseManager.CheckFeatureValidity(VConnectLicenseManager.Features.Names.UserGroup);

            if (!RepositoryFactory.ValidateDbSetting())
                return null;

            List<UserGroupInfo> result = new List<UserGroupInfo>();
            var userInfo = SelbeLixApi.GetCurrentUserInfo(HttpContext.Current);
            using (var db = GetDataContext())
            {
                if (PermissionManager.IsSubscriptionAdmin(db, subscriptionId, userInfo.UserId))
                {
                    var userGroupsData = db.GetUserGroupsData(subscriptionId);

                    foreach (var group in userGroupsData)
                    {
                        result.Add(new UserGroupInfo(group));
                    }
                }
            }

            return result;
        }



        /// <summary>
        /// Creates a group and its member rows after the admin check and the name check. A name
        /// already used in the subscription throws before anything is added.
        /// </summary>
        [HttpPost]
        [InvalidateCacheOutput("GetUserGroups")]
        public void CreateUserGroup(string subscriptionId, UserGroupInput input)
        {
            VConnectLicenseManager.CheckLicenseViolations(null);
            VConnectLicenseManager.CheckFeatureValidity(VConnectLicenseManager.Features.Names.UserGroup);

            using (var db = GetDataContext())
            {
                RequireSubscriptionAdmin(db, input.SubscriptionId);
                // validate group name
                ValidateGroupNameAvailable(db, subscriptionId, input.GroupName);


                var usersGroupData = new Persistence.Sql.Data.UserGroups.UserGroupData(input);
                // create user group in DB
                var createdGroup = db.AddUserGroup(usersGroupData);

                List<Persistence.Sql.Data.UserGroups.UserGroupUsersData> groupUsers = new List<Persistence.Sql.Data.UserGroups.UserGroupUsersData>();
                // Adds one member row per entry in input.Users, each pointing at the new group's
                // Id. The rows are written by the SaveChanges below.
                foreach (var user in input.Users)
                {
                    groupUsers.Add(new Persistence.Sql.Data.UserGroups.UserGroupUsersData
                    {
                        GroupId = createdGroup.Id,
                        UserId = user
                    });
                }
                db.UserGroupUsers.AddRange(groupUsers);

                db.SaveChanges();
            }
        }

        /// <summary>
        /// Renames a group and syncs its members to input.Users. If the group is missing or belongs
        /// to a subscription other than input.SubscriptionId (compared ignoring case), a
        /// SelbeLixOpError is thrown.
        /// </summary>
        [HttpPost]
        [InvalidateCacheOutput("GetUserGroups")]
        public void UpdateUserGroup(string subscriptionId, UserGroupInput input)
        {
            VConnectLicenseManager.CheckLicenseViolations(null);
            VConnectLicenseManager.CheckFeatureValidity(VConnectLicenseManager.Features.Names.UserGroup);

            using (var db = GetDataContext())
            {
                RequireSubscriptionAdmin(db, input.SubscriptionId);

                var existingGroupData = db.GetUserGroupData(input.Id);
                if (existingGroupData == null
                    || !string.Equals(existingGroupData.SubscriptionId, input.SubscriptionId, StringComparison.OrdinalIgnoreCase))
                {
                    SelbeLixOpError.Throw(string.Format("Group {0} seems to have been deleted", input.GroupName));
                }

                string existingGroupName = existingGroupData.GroupName;
                // Only a changed name is checked, so keeping the current name does not collide
                // with the group itself.
                if (existingGroupName != input.GroupName)
                {
                    // validate group name
                    ValidateGroupNameAvailable(db, subscriptionId, input.GroupName);
                }

                existingGroupData.GroupName = input.GroupName;

                // Members are compared by user id. Existing {a, b} and input {b, c} give newUsers
                // {c} and deletedUsers {a}. ToList fixes both lists before any row is added or
                // removed.
                var existingUsers = existingGroupData.GroupUsers.Select(p => p.UserId);
                List<string> newUsers = input.Users.Except(existingUsers).ToList();
                List<string> deletedUsers = existingUsers.Except(input.Users).ToList();

                bool doInvalidateUserPermissions = false;

                if (newUsers.Count > 0)
                {
                    doInvalidateUserPermissions = true;
                    var newUsersData = newUsers.Select(p => new Persistence.Sql.Data.UserGroups.UserGroupUsersData
                    {
                        GroupId = input.Id,
                        UserId = p
                    }).ToList();
                    db.UserGroupUsers.AddRange(newUsersData);
                }

                if (deletedUsers.Count > 0)
                {
                    doInvalidateUserPermissions = true;
                    // Rows to delete are taken from the group's loaded members, so only current
                    // members can be removed.
                    var deleteUsersData = existingGroupData.GroupUsers.Where(p => deletedUsers.Contains(p.UserId));
                    db.UserGroupUsers.RemoveRange(deleteUsersData);
                }

                db.SaveChanges();

                // Role assignments are looked up by existingGroupName, the name the group had
                // before this update.
                bool roleExists = db.ResourceGroupRoles.Any(p => p.Identity.Identity == existingGroupName);
                // The cache notification carries only the changed users, {c, a} in the example
                // above, and leaves out unchanged members.
                if (doInvalidateUserPermissions || roleExists)
                {
                    TenantUserPermissionsCacheManager.OnUpdateUserGroupRole(
                    new UserGroupInfo(existingGroupData)
                    {
                        Users = newUsers.Concat(deletedUsers).ToList()
                    });
                }
            }
        }

        /// <summary>
        /// Throws SelbeLixOpError when any group in subscriptionId already has groupName.
        /// </summary>
        private void ValidateGroupNameAvailable(VConnectDataContext db, string subscriptionId, string groupName)
        {
            bool existingGroupName = db.UserGroups.Any(p => p.GroupName == groupName && p.SubscriptionId == subscriptionId);
            if (existingGroupName)
                throw new SelbeLixOpError(string.Format("The group with the name {0} alredy exists", groupName));
        }

        /// <summary>
        /// Builds a member row for userId and groupId without adding it to the context.
        /// </summary>
        private Persistence.Sql.Data.UserGroups.UserGroupUsersData NewUserGroupUser(string userId, long groupId)
        {
            return new Persistence.Sql.Data.UserGroups.UserGroupUsersData
            {
                UserId = userId,
                GroupId = groupId
            };
        }
    }
}
