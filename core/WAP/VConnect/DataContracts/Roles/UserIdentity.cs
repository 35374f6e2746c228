/*
 * Turns role-assignment data from interfaces into plain classes: an identity with its resource
 * group roles and subscription roles. Each constructor maps scalar fields and then wraps nested
 * objects, skipping those that come back null. The role classes also rebuild a bare
 * UserIdentityInfo on request.
 */
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.Operations.Common;
using System.Collections.Generic;
using System.Linq;
using SelbeLix.WAP.VConnect.DataContracts.ResourceGroups;

namespace SelbeLix.WAP.VConnect.DataContracts.Roles
{


    public class UserIdentityInfo : IUserIdentityInfo
    {
        public long Id { get; set; }
        public string Identity { get; set; }
        public IdentityType IdentityType { get; set; }
        public string IdentityTypeString { get; set; }

        public List<UserIdentityResourceGroupRoleInfo> ResourceGroupRoles { get; set; }
        public List<UserIdentitySubscriptionRoleInfo> SubscriptionRoles { get; set; }

        public UserIdentityInfo() : base()
        {
            this.ResourceGroupRoles = new List<UserIdentityResourceGroupRoleInfo>();
            this.SubscriptionRoles = new List<UserIdentitySubscriptionRoleInfo>();
        }
        /// <summary>
        /// Chains to this() so both role lists exist before AddRange, and a null list from the
        /// source leaves them empty instead of null.
        /// </summary>
        public UserIdentityInfo(IUserIdentityInfo data) : this()
        {
            DataMapper.Map(data, this);
            var resourceGroupRoles = data.GetResourceGroupRoles();
            if (resourceGroupRoles != null)
            {
                // Each role is copied into a new concrete object, so later changes to the source
                // do not reach this list.
                this.ResourceGroupRoles.AddRange(resourceGroupRoles.Select(rg => new UserIdentityResourceGroupRoleInfo(rg)));
            }
            var subscriptionRoles = data.GetSubscriptionRoles();
            if (subscriptionRoles != null)
            {
                this.SubscriptionRoles.AddRange(subscriptionRoles.Select(rg => new UserIdentitySubscriptionRoleInfo(rg)));
            }
        }

        public IEnumerable<IUserIdentityResourceGroupRoleInfo> GetResourceGroupRoles()
        {
            return this.ResourceGroupRoles;
        }

        public IEnumerable<IUserIdentitySubscriptionRoleInfo> GetSubscriptionRoles()
        {
            return this.SubscriptionRoles;
        }
    }

    public class UserIdentityResourceGroupRoleInfo : IUserIdentityResourceGroupRoleInfo
    {
        public UserIdentityResourceGroupRoleInfo() : base() { }
        /// <summary>
        /// Starts with Map, then replaces the interface-typed parts with concrete copies. An
        /// identity returned by GetUserIdentity overwrites the Identity fields that Map may have
        /// set.
        /// </summary>
        public UserIdentityResourceGroupRoleInfo(IUserIdentityResourceGroupRoleInfo data) : this()
        {
            DataMapper.Map(data, this);
            var role = data.GetRole();
            if (role != null)
            {
                this.Role = new RoleInfo(role);

            }
            var resourceGroup = data.GetResourceGroup();
            if (resourceGroup != null)
            {
                // The role is passed along even when it is null, so ResourceGroupUserRoleInfo must
                // be built from the group alone in that case.
                this.ResourceGroupUserRoleInfo = new ResourceGroupUserRoleInfo(resourceGroup, role);
            }

            var userIdentity = data.GetUserIdentity();
            if (userIdentity != null)
            {
                this.Identity = userIdentity.Identity;
                this.IdentityType = userIdentity.IdentityType;
                this.IdentityTypeString = userIdentity.IdentityTypeString;
            }
        }
        public long UserIdentityId { get; set; }
        public string Identity { get; set; }
        public IdentityType IdentityType { get; set; }
        public string IdentityTypeString { get; set; }

        public long RoleId { get; set; }
        public long ResourceGroupId { get; set; }

        public ResourceGroupUserRoleInfo ResourceGroupUserRoleInfo { get; set; }
        public RoleInfo Role { get; set; }


        public IResourceGroupInfo GetResourceGroup()
        {
            return this.ResourceGroupUserRoleInfo;
        }

        public IRoleInfo GetRole()
        {
            return this.Role;
        }

        /// <summary>
        /// Builds a new object on every call from the stored scalar fields. Its role lists start
        /// empty, so roles do not carry over through this path.
        /// </summary>
        public IUserIdentityInfo GetUserIdentity()
        {
            return new UserIdentityInfo()
            {
                Id = UserIdentityId,
                Identity = Identity,
                IdentityType = IdentityType,
                IdentityTypeString = IdentityTypeString
            };
        }
    }

    public class UserIdentitySubscriptionRoleInfo : IUserIdentitySubscriptionRoleInfo
    {
        public UserIdentitySubscriptionRoleInfo() : base() { }
        public UserIdentitySubscriptionRoleInfo(IUserIdentitySubscriptionRoleInfo data) : this()
        {
            // Works like the resource group version, but a subscription is wrapped in
            // SubscriptionInfo, and the subscription is read before the role.
            DataMapper.Map(data, this);

            var subscription = data.GetSubscription();
            if (subscription != null)
            {
                this.Subscription = new SubscriptionInfo(subscription);
            }
            var role = data.GetRole();
            if (role != null)
            {
                this.Role = new RoleInfo(role);

            }
            var userIdentity = data.GetUserIdentity();
            if (userIdentity != null)
            {
                this.Identity = userIdentity.Identity;
                this.IdentityType = userIdentity.IdentityType;
                this.IdentityTypeString = userIdentity.IdentityTypeString;
            }
        }

        public long UserIdentityId { get; set; }
        public string Identity { get; set; }
        public IdentityType IdentityType { get; set; }
        public string IdentityTypeString { get; set; }

        public long RoleId { get; set; }
        public string SubscriptionId { get; set; }

        public SubscriptionInfo Subscription { get; set; }
        public RoleInfo Role { get; set; }

        public ISubscriptionData GetSubscription()
        {
            return this.Subscription;
        }

        public IRoleInfo GetRole()
        {
            return this.Role;
        }

        /// <summary>
        /// Builds a new object each call with empty role lists, in the same way as the resource
        /// group version.
        /// </summary>
        public IUserIdentityInfo GetUserIdentity()
        {
            return new UserIdentityInfo()
            {
                Id = UserIdentityId,
                Identity = this.Identity,
                IdentityType = this.IdentityType,
                IdentityTypeString = this.IdentityTypeString
            };
        }
    }
}
