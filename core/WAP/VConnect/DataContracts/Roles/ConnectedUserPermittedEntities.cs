/*
 * Gathers a connected user's subscriptions and resource groups into buckets by access level, built
 * from the user's identities and their role assignments. The access checks cascade: owner implies
 * contributor, and contributor implies read. Each check searches the lists for a matching id. The
 * Get methods join the buckets in owner, contributor, read order.
 */
using SelbeLix.WAP.VConnect.DataContracts.ResourceGroups;
using System.Collections.Generic;
using System.Linq;

namespace SelbeLix.WAP.VConnect.DataContracts.Roles
{
    public class ConnectedUserPermittedEntities
    {
        public ConnectedUserInfo ConnectedUser { get; set; }

        public List<SubscriptionInfo> OwnerSubscriptions { get; set; }
        public List<SubscriptionInfo> ContributorSubscriptions { get; set; }
        public List<SubscriptionInfo> ReadOnlySubscriptions { get; set; }

        public List<ResourceGroupInfo> OwnerResourceGroups { get; set; }
        public List<ResourceGroupInfo> ContributorResourceGroups { get; set; }
        public List<ResourceGroupInfo> ReadOnlyResourceGroups { get; set; }
        /// <summary>
        /// The identity constructor never adds to this list; it is only included by
        /// GetAllResourceGroupInfos.
        /// </summary>
        public List<ResourceGroupInfo> NoAccessResourceGroups { get; set; }

        public ConnectedUserPermittedEntities()
        {
            this.OwnerResourceGroups = new List<ResourceGroupInfo>();
            this.ContributorResourceGroups = new List<ResourceGroupInfo>();
            this.ReadOnlyResourceGroups = new List<ResourceGroupInfo>();
            NoAccessResourceGroups = new List<ResourceGroupInfo>();

            this.OwnerSubscriptions = new List<SubscriptionInfo>();
            this.ContributorSubscriptions = new List<SubscriptionInfo>();
            this.ReadOnlySubscriptions = new List<SubscriptionInfo>();
        }

        public ConnectedUserPermittedEntities(
            ConnectedUserInfo user,
            IEnumerable<UserIdentityInfo> userIdentities) : this()
        {
            this.ConnectedUser = user;
            
            foreach (var item in userIdentities)
            {
                foreach (var roll in item.ResourceGroupRoles)
                {
                    // The highest flag wins, so a group with both owner and contributor access
                    // goes only into the owner list. A role with none of the three flags is
                    // dropped. The same group can appear more than once when several identities
                    // grant it.
                    if (roll.ResourceGroupUserRoleInfo.HasOwnerAccess) { this.OwnerResourceGroups.Add(roll.ResourceGroupUserRoleInfo); }
                    else if (roll.ResourceGroupUserRoleInfo.HasContributorAccess) { this.ContributorResourceGroups.Add(roll.ResourceGroupUserRoleInfo); }
                    else if (roll.ResourceGroupUserRoleInfo.HasReadAccess) { this.ReadOnlyResourceGroups.Add(roll.ResourceGroupUserRoleInfo); }
                }
                
                foreach (var roll in item.SubscriptionRoles)
                {
                    // Subscriptions are sorted by which default role they carry, in the same order
                    // of precedence. Roles that are not default owner, contributor or reader roles
                    // add nothing.
                    if (roll.Role.IsDefaultOwnerRole) { this.OwnerSubscriptions.Add(roll.Subscription); }
                    else if (roll.Role.IsDefaultContributorRole) { this.ContributorSubscriptions.Add(roll.Subscription); }
                    else if (roll.Role.IsDefaultReaderRole) { this.ReadOnlySubscriptions.Add(roll.Subscription); }
                }
            }
        }
        
        public IEnumerable<SubscriptionInfo> GetAllAccesibleSubscriptionInfos()
        {
            return this.OwnerSubscriptions.Concat(this.ContributorSubscriptions).Concat(this.ReadOnlySubscriptions);
        }
        public IEnumerable<ResourceGroupInfo> GetAllAccesibleResourceGroupInfos()
        {
            return this.OwnerResourceGroups.Concat(this.ContributorResourceGroups).Concat(this.ReadOnlyResourceGroups);
        }
        public IEnumerable<ResourceGroupInfo> GetAllResourceGroupInfos()
        {
            return OwnerResourceGroups.Concat(ContributorResourceGroups).Concat(ReadOnlyResourceGroups).Concat(NoAccessResourceGroups);
        }

        public bool HasResourceGroupReadAccess(long? resourceGroupId)
        {
            // A missing or non-positive id counts as no specific group and returns true. For
            // example, if group 5 is only in OwnerResourceGroups, calling this with 5 returns true
            // through the contributor check and then the owner check.
            if (resourceGroupId == null || resourceGroupId <= 0)
                return true;
            // Past the guard the id always has a value, so the lambda compares rg.Id with that
            // value.
            return HasResourceGroupContributorAccess(resourceGroupId) || this.ReadOnlyResourceGroups.Any(rg => rg.Id == (resourceGroupId.HasValue ? resourceGroupId.Value : rg.Id));
        }
        public bool HasResourceGroupContributorAccess(long? resourceGroupId)
        {
            if (resourceGroupId == null || resourceGroupId <= 0)
                return true;
            return HasResourceGroupOwnerAccess(resourceGroupId) || this.ContributorResourceGroups.Any(rg => rg.Id == (resourceGroupId.HasValue ? resourceGroupId.Value : rg.Id));
        }
        public bool HasResourceGroupOwnerAccess(long? resourceGroupId)
        {
            if (resourceGroupId == null || resourceGroupId <= 0)
                return true;
            return this.OwnerResourceGroups.Any(rg => rg.Id == (resourceGroupId.HasValue ? resourceGroupId.Value : rg.Id));
        }

        /// <summary>
        /// Subscription ids are compared as exact, case-sensitive strings. There is no guard for
        /// empty ids, unlike the resource group checks.
        /// </summary>
        public bool HasSubscriptionReadAccess(string subscriptionId)
        {
            return HasSubscriptionContributorAccess(subscriptionId) || this.ReadOnlySubscriptions.Any(rg => rg.SubscriptionId == subscriptionId);
        }
        public bool HasSubscriptionContributorAccess(string subscriptionId)
        {
            return HasSubscriptionOwnerAccess(subscriptionId) || this.ContributorSubscriptions.Any(rg => rg.SubscriptionId == subscriptionId);
        }
        public bool HasSubscriptionOwnerAccess(string subscriptionId)
        {
            return this.OwnerSubscriptions.Any(rg => rg.SubscriptionId == subscriptionId);
        }
    }
}
