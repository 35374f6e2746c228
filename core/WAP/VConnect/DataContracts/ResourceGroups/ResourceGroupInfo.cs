using System;
using System.Collections.Generic;
using System.Linq;
using SelbeLix.WAP.VConnect.DataContracts.Roles;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;

namespace SelbeLix.WAP.VConnect.DataContracts.ResourceGroups
{
    /// <summary>
    /// A resource group of a subscription as the API returns it. Id 0 stands for the
    /// subscription's default group, which holds the resources assigned to no group.
    /// </summary>
    public class ResourceGroupInfo : IResourceGroupInfo
    {
        public const string DefaultResourceGroupName = "Default";

        public long Id { get; set; }

        public long ResourceGroupId
        {
            get { return this.Id; }
            set { this.Id = value; }
        }

        public string SubscriptionId { get; set; }

        public string SubscriptionName { get; set; }

        public string SubscriptionAdminId { get; set; }

        public string Name { get; set; }

        public ResourceGroupProvisioningStatus ProvisioningStatus { get; set; }

        public DateTime? CreatedTime { get; set; }

        public DateTime? LastUpdatedTime { get; set; }

        /// <summary>
        /// The group's tags as "name:value" pairs joined by commas.
        /// </summary>
        public string TagsDisplay { get; set; }

        public ResourceGroupInfo()
        {
        }

        public ResourceGroupInfo(IResourceGroupInfo data)
        {
            this.Id = data.Id;
            this.SubscriptionId = data.SubscriptionId;
            this.Name = data.Name;
            this.ProvisioningStatus = data.ProvisioningStatus;
            this.CreatedTime = data.CreatedTime;
            this.LastUpdatedTime = data.LastUpdatedTime;
        }

        public ResourceGroupInfo(IResourceGroupInfo data, IEnumerable<ITagInfo> tags) : this(data)
        {
            this.SetTagsDisplay(tags);
        }

        public void SetTagsDisplay(IEnumerable<ITagInfo> tags)
        {
            this.TagsDisplay = tags == null ? null : string.Join(", ", tags.Select(t => t.TagName + ":" + t.TagValue));
        }

        public static ResourceGroupUserRoleInfo GetDefaultResourceGroupUserRoleInfo(string subscriptionId, string adminId, string subscriptionName = null)
        {
            return new ResourceGroupUserRoleInfo
            {
                Id = 0,
                Name = DefaultResourceGroupName,
                SubscriptionId = subscriptionId,
                SubscriptionAdminId = adminId,
                SubscriptionName = subscriptionName,
                HasOwnerAccess = true,
                HasContributorAccess = true,
                HasReadAccess = true,
            };
        }
    }

    /// <summary>
    /// A resource group with the calling user's access to it and its usage figures.
    /// </summary>
    public class ResourceGroupUserRoleInfo : ResourceGroupInfo
    {
        public ResourceGroupUserRoleInfo()
        {
        }

        public ResourceGroupUserRoleInfo(IResourceGroupInfo data) : base(data)
        {
            var info = data as ResourceGroupInfo;
            if (info != null)
            {
                this.SubscriptionName = info.SubscriptionName;
                this.SubscriptionAdminId = info.SubscriptionAdminId;
                this.TagsDisplay = info.TagsDisplay;
            }
        }

        /// <summary>
        /// The access flags follow the built-in role the user holds on the group: an owner is also
        /// a contributor and a reader, a contributor also a reader. No role gives no access.
        /// </summary>
        public ResourceGroupUserRoleInfo(IResourceGroupInfo data, IRoleInfo role) : this(data)
        {
            if (role != null)
            {
                var roleInfo = new RoleInfo(role);
                this.HasOwnerAccess = roleInfo.IsDefaultOwnerRole;
                this.HasContributorAccess = this.HasOwnerAccess || roleInfo.IsDefaultContributorRole;
                this.HasReadAccess = this.HasContributorAccess || roleInfo.IsDefaultReaderRole;
            }
        }

        public bool HasOwnerAccess { get; set; }

        public bool HasContributorAccess { get; set; }

        public bool HasReadAccess { get; set; }

        public int TotalVMResources { get; set; }

        public int AllocatedCpuCores { get; set; }

        public long AllocatedMemoryMb { get; set; }

        public int TotalSeviceRequestCount { get; set; }

        public int PendingRequests { get; set; }

        public int DeniedRequests { get; set; }
    }
}
