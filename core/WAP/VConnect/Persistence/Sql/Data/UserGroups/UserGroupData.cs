/*
 * Entity row for a user group within a subscription, with its member rows in GroupUsers. Explicit
 * IUserGroupInfo members expose the subscription's name and the members as interfaces without
 * adding columns.
 */
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.DataContracts.UserGroups;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelbeLix.WAP.VConnect.Persistence.Sql.Data.UserGroups
{
    [Table("UserGroups")]
    public class UserGroupData : IUserGroupInfo
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long Id { get; set; }
        [MaxLength(128)]
        public string GroupName { get; set; }

        /// <summary>The group's identity as permissions look it up (its name); not stored.</summary>
        public string Identity { get { return GroupName; } }
        [MaxLength(128)]
        public string SubscriptionId { get; set; }

        [ForeignKey("SubscriptionId")]
        public virtual SelbeLix.WAP.VConnect.Api.Data.SubscriptionData Subscription
        {
            get;
            set;
        }
        /// <summary>
        /// Pairs with UserGroupUsersData.UserGroup, so the GroupId on each member row decides which
        /// group's collection the row appears in.
        /// </summary>
        [InverseProperty("UserGroup")]
        public virtual ICollection<UserGroupUsersData> GroupUsers { get; set; }

        /// <summary>
        /// Reads through the Subscription navigation property, so it throws a
        /// NullReferenceException when that related row is not loaded.
        /// </summary>
        [NotMapped]
        string IUserGroupInfo.SubscriptionName => Subscription.SubscriptionName;

        [NotMapped]
        IEnumerable<IUserGroupUsersInfo> IUserGroupInfo.GroupUsers => GroupUsers;

        public UserGroupData()
        {
        }

        public UserGroupData(IUserGroupInfo data)
        {
            DataMapper.Map(data, this);
        }

        /// <summary>
        /// Second way to build the row, filling it from a UserGroupInput through DataMapper.Map.
        /// </summary>
        public UserGroupData(UserGroupInput data)
        {
            DataMapper.Map(data, this);
        }
    }
}
