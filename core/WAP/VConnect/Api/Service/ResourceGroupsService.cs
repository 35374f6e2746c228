/*
 * Serves resource groups inside subscriptions. It lists the groups the connected user may see,
 * with VM and deployment-request totals and tags, and it creates, renames and deletes groups. It
 * also assigns identities to roles on a group. Each public method opens its own repository from
 * the factory and disposes it before returning, so no entity state is kept between calls. Owner
 * access implies contributor access, which implies read access. After every write, the permission
 * caches are refreshed through PermissionManager and TenantUserPermissionsCacheManager for the
 * identities involved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Common;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.DataContracts.ResourceGroups;
using SelbeLix.WAP.VConnect.DataContracts.Roles;
using SelbeLix.WAP.VConnect.DataContracts.UserGroups;
using SelbeLix.WAP.VConnect.Persistence.Sql;
using SelbeLix.WAP.VConnect.Persistence.Sql.Data.ResourceGroups;
using SelbeLix.WAP.VConnect.Persistence.Sql.Data.Roles;
using SelbeLix.WAP.VConnect.Persistence.Sql.Data.UserGroups;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.Api.DataContext;
using SelbeLix.WAP.VConnect.Common.Permissions;
using SelbeLix.Operations.Persistence.Sql;

namespace SelbeLix.WAP.VConnect.Api.Service
{
    public class ResourceGroupsService : AbstractService
    {
        /// <summary>
        /// Creates a fresh repository for each public call and is shared with the PermissionManager
        /// instances built here.
        /// </summary>
        private readonly IVConnectRepositoryFactory m_repositoryFactory;
        /// <summary>
        /// Identity that every access check runs against, and the user who becomes Owner of any
        /// group this service creates.
        /// </summary>
        private readonly ConnectedUserInfo m_connectedUser;
        /// <summary>
        /// The isAdmin flag goes only to the base class; nothing in this class reads it.
        /// </summary>
        public ResourceGroupsService(IVConnectRepositoryFactory repositoryFactory, bool isAdmin, ConnectedUserInfo connectedUser) : base(isAdmin)
        {
            m_repositoryFactory = repositoryFactory;
            m_connectedUser = connectedUser;
        }
        /// <summary>
        /// Returns every identity-role assignment on the group, but only to an Owner or
        /// Contributor. A read-only or unrelated user gets an empty list rather than an error.
        /// </summary>
        public virtual List<UserIdentityResourceGroupRoleInfo> GetResourceGroupRoleInfos(long resourceGroupId)
        {
            List<UserIdentityResourceGroupRoleInfo> result = new List<UserIdentityResourceGroupRoleInfo>();

            using (IVConnectRepository context = m_repositoryFactory.Create())
            {
                // Single throws when no group has this id, so an unknown id fails before any
                // permission check runs.
                ResourceGroupData resourceGroupData = context.ResourceGroups.Single(e => e.Id == resourceGroupId);

                bool hasOwnerAccess = ResourceGroupUserRolePermissionManager.IsOwner(context, resourceGroupData.SubscriptionId, resourceGroupId, m_connectedUser);
                bool hasContributorAccess = ResourceGroupUserRolePermissionManager.IsContributor(context, resourceGroupData.SubscriptionId, resourceGroupId, m_connectedUser);

                if (hasOwnerAccess || hasContributorAccess)
                {
                    List<UserIdentityResourceGroupRole> userIdentityResourceGroupRoleData = context.ResourceGroupRoles.Where(e => e.ResourceGroupId == resourceGroupId).ToList();
                    foreach (UserIdentityResourceGroupRole data in userIdentityResourceGroupRoleData)
                    {
                        result.Add(new UserIdentityResourceGroupRoleInfo(data));
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns an empty list when the subscription is unknown. Otherwise it builds one overview
        /// for each group in the subscription, and GetResourceGroupTenantOverview drops the groups
        /// the user has no access to.
        /// </summary>
        public virtual List<ResourceGroupUserRoleInfo> GetVConnectResourceGroups(string subscriptionId)
        {
            List<ResourceGroupUserRoleInfo> infos = new List<ResourceGroupUserRoleInfo>();

            using (IVConnectRepository context = m_repositoryFactory.Create())
            {
                ISubscriptionData sub = context.GetSubscriptionData(subscriptionId);
                if (sub == null)
                {
                    return infos;
                }

                foreach (ResourceGroupData data in context.ResourceGroups.Where(e => e.SubscriptionId == subscriptionId))
                {
                    ResourceGroupUserRoleInfo result = GetResourceGroupTenantOverview(context, data, sub);
                    if (result != null)
                    {
                        infos.Add(result);
                    }
                }
            }

            return infos;
        }

        /// <summary>
        /// Appends the default group's summary when the list is empty. It also does so when the
        /// subscription still has a non-deleted VM with no group id; otherwise it leaves the list
        /// unchanged.
        /// </summary>
        private static void OnlyAddDefaultResourceGroup(string subscriptionId, List<ResourceGroupUserRoleInfo> infos, VConnectDataContext context, ISubscriptionData sub)
        {
            if(infos.Count > 0 && !context.VMConfigDatas.Any(t => t.SubscriptionId == subscriptionId && (int)t.CurrentState != (int)ResourceConfigState.Deleted && t.ResourceGroupId == null))
            {
                return;
            }

            infos.Add(GetDefaultResourceGroupInfo(subscriptionId, context, sub));
        }

        /// <summary>
        /// Builds the summary of the implicit default group from the records that have no
        /// resource-group id. All three access flags are set to true unconditionally, whoever the
        /// user is.
        /// </summary>
        public static ResourceGroupUserRoleInfo GetDefaultResourceGroupInfo(string subscriptionId, VConnectDataContext context, ISubscriptionData sub)
        {
            // Passing null for the group id is how the default-group path asks for records that
            // belong to no resource group.
            ResourceGroupMetrics metrics = CalculateResourceGroupMetrics(context, sub.SubscriptionId, null);
            ResourceGroupUserRoleInfo result = ResourceGroupInfo.GetDefaultResourceGroupUserRoleInfo(subscriptionId, sub.AdminId, sub.SubscriptionName);
            result.TotalVMResources = metrics.TotalVMResources;
            result.AllocatedCpuCores = metrics.TotalCpuCores;
            result.AllocatedMemoryMb = metrics.TotalMemoryMB;
            result.TotalSeviceRequestCount = metrics.TotalSeviceRequestCount;
            result.PendingRequests = metrics.PendingRequests;
            result.DeniedRequests = metrics.DeniedRequests;
            result.HasOwnerAccess = true;
            result.HasContributorAccess = true;
            result.HasReadAccess = true;
            return result;
        }

        /// <summary>
        /// Returns null when the user holds none of the three roles on the group; the caller treats
        /// null as "skip this group".
        /// </summary>
        private ResourceGroupUserRoleInfo GetResourceGroupTenantOverview(IVConnectRepository context, ResourceGroupData data, ISubscriptionData sub)
        {
            string subscriptionId = data.SubscriptionId;
            long resourceGroupId = data.Id;

            // Each check short-circuits on the stronger one, so an Owner costs one permission
            // query. A read-only user costs three, ending with owner false, contributor false and
            // read true.
            bool hasOwnerAccess = ResourceGroupUserRolePermissionManager.IsOwner(context, subscriptionId, resourceGroupId, m_connectedUser);
            bool hasContributorAccess = hasOwnerAccess || ResourceGroupUserRolePermissionManager.IsContributor(context, subscriptionId, resourceGroupId, m_connectedUser);
            bool hasReadOnlyAccess = hasContributorAccess || ResourceGroupUserRolePermissionManager.IsReadOnly(context, subscriptionId, resourceGroupId, m_connectedUser);

            if(!hasReadOnlyAccess)
            {
                return null;
            }

            var metrics = CalculateResourceGroupMetrics(context, subscriptionId, resourceGroupId);

            ResourceGroupUserRoleInfo result = new ResourceGroupUserRoleInfo(data) 
            { 
                SubscriptionName = sub.SubscriptionName,
                SubscriptionAdminId = sub.AdminId,
                TotalVMResources = metrics.TotalVMResources,
                AllocatedCpuCores = metrics.TotalCpuCores,
                AllocatedMemoryMb = metrics.TotalMemoryMB,
                HasOwnerAccess = hasOwnerAccess,
                HasContributorAccess = hasContributorAccess,
                HasReadAccess = hasReadOnlyAccess,
                TotalSeviceRequestCount = metrics.TotalSeviceRequestCount,
                PendingRequests = metrics.PendingRequests,
                DeniedRequests = metrics.DeniedRequests
            };
            result.SetTagsDisplay(GetResourceGroupTags(data, context));
            return result;
        }

        /// <summary>
        /// Totals cover the one group given, or the group-less records when resourceGroupId is
        /// null. Records in the Deleted state are excluded from the VM totals.
        /// </summary>
        private static ResourceGroupMetrics CalculateResourceGroupMetrics(IVConnectRepository context, string subscriptionId, long? resourceGroupId)
        {
            ResourceGroupMetrics metrics = new ResourceGroupMetrics();

            IQueryable<VMConfigData> vmQuery  = context.VMConfigDatas.Where(e => e.SubscriptionId == subscriptionId && e.ResourceGroupId == resourceGroupId && (int)e.CurrentState != (int)ResourceConfigState.Deleted);
            metrics.TotalVMResources = vmQuery.Count();
            // Memory and cores are summed only when at least one VM matched; with no VMs they keep
            // their default values.
            if (metrics.TotalVMResources > 0)
            {
                metrics.TotalMemoryMB = (int)vmQuery.Sum(e => e.ComputeInstance.MemoryMB);
                metrics.TotalCpuCores = vmQuery.Sum(e => e.ComputeInstance.CPUCores);
            }

            // Rejected requests are excluded from all three counts, so Denied is a subset of the
            // total. For example, five requests with one Rejected, two WaitingForApproval and one
            // Denied give total 4, pending 2, denied 1.
            IQueryable<DeploymentRequestData> requestQuery = context.DeploymentRequests.Where(e => e.SubscriptionId == subscriptionId && e.ResourceGroupId == resourceGroupId && (int)e.Status != (int)SelbeLix.Operations.Common.DeploymentRequestStatus.Rejected);
            metrics.TotalSeviceRequestCount = requestQuery.Count();
            metrics.PendingRequests = requestQuery.Count(e => (int)e.Status == (int)SelbeLix.Operations.Common.DeploymentRequestStatus.WaitingForApproval);
            metrics.DeniedRequests = requestQuery.Count(e => (int)e.Status == (int)SelbeLix.Operations.Common.DeploymentRequestStatus.Denied);
            return metrics;
        }

        /// <summary>
        /// Resolves the group's tag links into tag details with one query per link. Only tags in
        /// the group's own subscription are matched, so a link whose tag id is not found there adds
        /// nothing.
        /// </summary>
        private static List<ITagInfo> GetResourceGroupTags(ResourceGroupData data, IVConnectRepository context)
        {
            List<ResourceGroupTagData> tags = data.Tags.ToList();
            List<ITagInfo> result = new List<ITagInfo>();
            foreach (ResourceGroupTagData tag in tags)
            {
                List<TagInfo> tagDatas = context.Tags.Where(e => e.SubscriptionId == data.SubscriptionId && e.Id == tag.TagId)
                    .Select(e => new TagInfo
                    {
                        SubscriptionId = e.SubscriptionId,
                        Id = e.Id,
                        CreatedTime = e.CreatedTime,
                        TagName = e.TagName,
                        TagValue = e.TagValue
                    }).ToList();
                result.AddRange(tagDatas);
            }

            return result;
        }

        /// <summary>
        /// A positive input.Id renames an existing group. Any other id creates a new group, making
        /// the connected user its Owner and the wildcard identity its Contributor. Both paths end
        /// by refreshing the connected user's cached permissions.
        /// </summary>
        public void CreateUpdateResourceGroup(string subscriptionId, CreateUpdateResourceGroupInput input)
        {
            using (IVConnectRepository context = m_repositoryFactory.Create())
            {
                if (input.Id > 0)
                {
                    //update
                    ResourceGroupData data = context.ResourceGroups.First(e => e.SubscriptionId == subscriptionId && e.Id == input.Id);

                    // Saves only when the name actually changes, but the permission refresh below
                    // runs either way.
                    if(data.Name != input.Name)
                    {
                        data.Name = input.Name;
                        context.SaveChanges();
                    }

                    new PermissionManager(m_repositoryFactory).OnResourceGroupUpdated(input.Id);
                }
                else
                {
                    //add
                    ResourceGroupData resourceGroupData = new ResourceGroupData
                    {
                        SubscriptionId = subscriptionId,
                        Name = input.Name,
                        ProvisioningStatus = ResourceGroupProvisioningStatus.Available
                    };
                    // The group is only queued here; it gets its id on the single SaveChanges
                    // below, together with any new identities, roles and assignments.
                    resourceGroupData = context.ResourceGroups.Add(resourceGroupData);

                    // Candidate identities and all roles are loaded once, so the helpers below can
                    // search in memory and queue a new entity only when a match is missing.
                    List<UserIdentity> identities = context.Identities.Where(e => e.Identity == m_connectedUser.UserId || e.Identity == VConnectDataContext.WilcardUserIdentityName).ToList();
                    List<RoleData> roles = context.Roles.ToList();

                    // The wildcard identity is looked up with type All; an entry with the same
                    // name but another type does not match and causes a new one to be queued.
                    UserIdentity adminAssociatedUserIdentity = GetUserIdentity(context, identities, VConnectDataContext.WilcardUserIdentityName, IdentityType.All);

                    List<UserIdentityResourceGroupRole> roleAssigments = new List<UserIdentityResourceGroupRole>()
                    {
                        new UserIdentityResourceGroupRole
                        {
                            Identity = GetUserIdentity(context, identities, m_connectedUser.UserId, IdentityType.User),
                            Role = GetRole(context, roles, "Owner", "Default Owner Role"),
                            ResourceGroup = resourceGroupData
                        },
                        new UserIdentityResourceGroupRole
                        {
                            Identity = adminAssociatedUserIdentity,
                            Role = GetRole(context, roles, "Contributor", "Default Contributor Role"),
                            ResourceGroup = resourceGroupData
                        }
                    };
                    context.ResourceGroupRoles.AddRange(roleAssigments);
                    context.SaveChanges();

                    // The subscription refresh runs only after the save, so it sees the new group
                    // and its assignments.
                    PermissionManager.OnSubscriptionUpdated(subscriptionId);

                    // The wildcard identity's refresh is narrowed to this subscription's groups
                    // inside OnResourceGroupRoleUpdated.
                    OnResourceGroupRoleUpdated(context, adminAssociatedUserIdentity.Identity, adminAssociatedUserIdentity.IdentityType, subscriptionId);
                }

                PermissionManager.OnUserUpdates(m_connectedUser);
            }
        }

        /// <summary>
        /// Matches on both name and type. A missing identity is queued on the repository but not
        /// saved and not added to the list; the caller's SaveChanges persists it.
        /// </summary>
        private UserIdentity GetUserIdentity(IVConnectRepository context, List<UserIdentity> identities, string userIdentity, IdentityType identityType)
        {
            UserIdentity result = identities.FirstOrDefault(u => u.Identity == userIdentity && u.IdentityType == identityType);
            if (result == null)
            {
                result = context.Identities.Add(new UserIdentity
                {
                    Identity = userIdentity,
                    IdentityType = identityType,
                });
            }
            return result;
        }

        /// <summary>
        /// Matches on name only. A missing role is queued with the given description and is saved
        /// by the caller.
        /// </summary>
        private RoleData GetRole(IVConnectRepository context, List<RoleData> roles, string roleName, string roleDescription)
        {
            RoleData role = roles.FirstOrDefault(e => e.Name == roleName);
            if(role == null)
            {
                role = context.Roles.Add(new RoleData
                {
                    Name = roleName,
                    Description = roleDescription
                });
            }

            return role;
        }

        /// <summary>
        /// Refuses to remove a subscription's last group, or any group that still holds a VM not in
        /// the Deleted state. With no groups at all, the First call below throws instead.
        /// </summary>
        public void DeleteResourceGroup(string subscriptionId, CreateUpdateResourceGroupInput input)
        {
            using (IVConnectRepository context = m_repositoryFactory.Create())
            {
                List<ResourceGroupData> rgList = context.ResourceGroups.Where(e => e.SubscriptionId == subscriptionId).ToList();
                if (rgList.Count == 1)
                {
                    throw new SelbeLixOpError("Can't delete the last one resource group");
                }

                ResourceGroupData toDeleteResourceGroup = rgList.First(rg => rg.Id == input.Id);

                // VMs already in the Deleted state do not block removal.
                if (toDeleteResourceGroup.VMConfigs.Any( vm=> (int)vm.CurrentState != (int)ResourceConfigState.Deleted))
                {
                    throw new SelbeLixOpError("Can't delete the non-empty resource group");
                }
                // The group-change notification runs before the row is removed and saved, while
                // the group still exists in the store.
                new PermissionManager(m_repositoryFactory).OnResourceGroupUpdated(input.Id);
                context.ResourceGroups.Remove(toDeleteResourceGroup);
                context.SaveChanges();

                PermissionManager.OnUserUpdates(m_connectedUser);
            }
        }

        /// <summary>
        /// Fixed option lists for the role editor. The All identity type used for the wildcard
        /// identity is not offered.
        /// </summary>
        public CreateResourceGroupRoleOptions GetCreateResourceGroupRoleOptions()
        {
            List<string> identityTypes = new List<string>
            {
                IdentityType.Role.ToString(),
                IdentityType.User.ToString(),
            };

            List<string> roles = new List<string> 
            {
                 "Contributor",
                 "Owner",
                 "ReadOnly"
            };

            return new CreateResourceGroupRoleOptions
            {
                IdentityTypes = identityTypes,
                RoleNames = roles,
            };
        }

        /// <summary>
        /// With empty ExistingIdentity it adds an assignment. Otherwise it replaces the assignment
        /// named by the Existing fields. A missing role or identity is created on the way, but the
        /// user must be active.
        /// </summary>
        public void CreateUpdateResourceGroupRole(ResourceGroupUserRoleInput input)
        {
            // Nothing to do when identity, role and identity type all equal the existing ones, so
            // no repository is opened.
            if(input.ExistingIdentity == input.UserIdentity && input.ExistingRoleName == input.RoleName && input.IdentityType == input.ExistingIdentityType)
            {
                return;
            }

            using (IVConnectRepository context = m_repositoryFactory.Create())
            {
                RoleData roleData = context.Roles.FirstOrDefault(r => r.Name == input.RoleName);
                if (roleData == null)
                {
                    RoleData newRoleData = new RoleData { Name = input.RoleName, Description = input.RoleName + " user" };

                    roleData = context.Roles.Add(newRoleData);
                    // Saved at once so roleData carries its database id for the comparison and
                    // insert below.
                    context.SaveChanges();
                }

                List<string> activeUsers = context.GetActiveUsers();
                // Both user and role identities are checked against this active-user list.
                if (!activeUsers.Contains(input.UserIdentity))
                {
                    throw new SelbeLixOpError("Can't map unExist user to a role");
                }

                UserIdentity newUserIdentity = context.GetUserIdentity(input.UserIdentity, input.IdentityType);
                if (newUserIdentity == null)
                {
                    UserIdentity newIdentityData = new UserIdentity
                    {
                        Identity = input.UserIdentity,
                        IdentityType = input.IdentityType
                    };
                    newUserIdentity = context.Identities.Add(newIdentityData);
                    // Saved at once so newUserIdentity has an id before it is compared with the
                    // current assignment.
                    context.SaveChanges();
                }
                else
                {
                    // Only an identity that already existed can hold an assignment, so the
                    // duplicate check runs only in this branch. It throws when the identity
                    // already has the requested role on this group.
                    UserIdentityResourceGroupRole repeatedUserRoleData = context.GetResourceGroupRole(input.ResourceGroupId, newUserIdentity, input.RoleName);
                    if (repeatedUserRoleData != null)
                    {
                        throw new SelbeLixOpError("Try map user identity to a role which the identity has already already"); 
                    }
                }

                if (string.IsNullOrEmpty(input.ExistingIdentity))
                {
                    context.AddResourceGroupRole(input.ResourceGroupId, newUserIdentity, roleData);
                }
                else //update
                {
                    UserIdentity currentUserIdentity = context.GetUserIdentity(input.ExistingIdentity, input.ExistingIdentityType);
                    // Found through the old identity, type and role name. The assignment is
                    // replaced only when the role or the identity differs by database id.
                    UserIdentityResourceGroupRole currentUserRole = context.GetResourceGroupRole(input.ResourceGroupId, currentUserIdentity, input.ExistingRoleName);

                    // Only update the role-identity  if they are different
                    if (currentUserRole.RoleId != roleData.Id || currentUserRole.Identity.Id != newUserIdentity.Id)
                    {
                        // The old row is removed and saved before the new one is added, so the two
                        // rows are never saved together.
                        context.ResourceGroupRoles.Remove(currentUserRole);
                        context.SaveChanges();

                        context.AddResourceGroupRole(input.ResourceGroupId, newUserIdentity, roleData);
                    }
                }

                // Persists the added assignment; the update branch may reach here with nothing
                // left to save.
                context.SaveChanges();

                // Refreshes caches for the identity now holding the role, in the subscription the
                // input names.
                OnResourceGroupRoleUpdated(context, newUserIdentity.Identity, newUserIdentity.IdentityType, input.ResourceGroupSubscriptionId);
            }
        }

        /// <summary>
        /// Removes one identity's role on a group, evicts that identity's cached permissions and
        /// then rebuilds them from what remains.
        /// </summary>
        public void DeleteResourceGroupRole(ResourceGroupUserRoleInput input)
        {
            using (IVConnectRepository context = m_repositoryFactory.Create())
            {
                UserIdentity userIdentity = context.GetUserIdentity(input.UserIdentity, input.IdentityType);
                UserIdentityResourceGroupRole userIdentityResourceGroupRoleData = context.GetResourceGroupRole(input.ResourceGroupId, userIdentity, input.RoleName);

                // Captured before the removal, since the assignment is the only path to its
                // group's subscription here.
                string subscriptionId = userIdentityResourceGroupRoleData.ResourceGroup.SubscriptionId;

                context.ResourceGroupRoles.Remove(userIdentityResourceGroupRoleData);
                context.SaveChanges();

                // The removed role is no longer among the identity's roles, so its holder is evicted here.
                TenantUserPermissionsCacheManager.OnUpdateResourceGroup(new List<UserIdentityResourceGroupRoleInfo> { new UserIdentityResourceGroupRoleInfo { Identity = input.UserIdentity, IdentityType = input.IdentityType } });
                OnResourceGroupRoleUpdated(context, input.UserIdentity, input.IdentityType, subscriptionId);
            }
        }

        /// <summary>
        /// For a group-type (Role) identity with members, the group's role cache is refreshed
        /// first. Then every group assignment of the identity is pushed to the tenant permission
        /// cache.
        /// </summary>
        private static void OnResourceGroupRoleUpdated(IVConnectRepository context, string identity, IdentityType identityType, string subscriptionId)
        {
            List<UserIdentityResourceGroupRoleInfo> resourceGroupRoles = new List<UserIdentityResourceGroupRoleInfo>();

            if (identityType == IdentityType.Role)
            {
                UserGroupData userGroup = context.UserGroups.FirstOrDefault(e => e.GroupName == identity);
                if (userGroup != null && userGroup.GroupUsers.Count > 0)
                {
                    TenantUserPermissionsCacheManager.OnUpdateUserGroupRole(new UserGroupInfo(userGroup));
                }
            }

            UserIdentityInfo identityInfo = PermissionManager.GetUserIdentityInfo(identity, identityType, context);
            // The wildcard identity holds roles in every subscription, so only this subscription's
            // assignments are refreshed. For example, wildcard roles in subscriptions A and B with
            // subscriptionId A refresh only A's. Other identities refresh all their assignments.
            if (identity == VConnectDataContext.WilcardUserIdentityName)
            {
                resourceGroupRoles = identityInfo.ResourceGroupRoles.Where(e => e.ResourceGroupUserRoleInfo.SubscriptionId == subscriptionId).ToList();
            }
            else
            {
                resourceGroupRoles = identityInfo.ResourceGroupRoles;
            }

            TenantUserPermissionsCacheManager.OnUpdateResourceGroup(resourceGroupRoles);
        }

        /// <summary>
        /// Searches the caller's in-memory list, not the database, for a group named "default" in
        /// the subscription. A missing one is added and saved at once so it comes back with its id;
        /// the caller's list is not updated.
        /// </summary>
        public static ResourceGroupData GetOrAddDefaultResourceGroup(IVConnectRepository context, string subscriptionId, List<ResourceGroupData> resourceGroups)
        {
            ResourceGroupData result = resourceGroups.FirstOrDefault(p => p.Name == "default" && p.SubscriptionId == subscriptionId);
            if(result == null)
            {
                ResourceGroupData data = new ResourceGroupData
                {
                    SubscriptionId = subscriptionId,
                    Name = "default",
                    ProvisioningStatus = ResourceGroupProvisioningStatus.Available
                };

                result = context.ResourceGroups.Add(data);
                context.SaveChanges();
            }
            return result;
        }
    }
}
