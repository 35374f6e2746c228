/*
 * Role assignment of a user identity on a subscription, keyed by UserIdentityId, RoleId and
 * SubscriptionId together, so each combination of user, role and subscription is stored only once.
 */
using SelbeLix.WAP.VConnect.Api.Data;
using SelbeLix.WAP.VConnect.DataContracts.Roles;
using SelbeLix.WAP.VConnect.Public.Contracts;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelbeLix.WAP.VConnect.Persistence.Sql.Data.Roles
{
    [Table("UserIdentitySubscriptionRoles")]
    public class UserIdentitySubscriptionRole : IUserIdentitySubscriptionRoleInfo
    {
        [Key]
        [Column(Order = 1)]
        public long UserIdentityId { get; set; }
        [Key]
        [Column(Order = 2)]
        public long RoleId { get; set; }
        [Key]
        [Column(Order = 3)]
        public string SubscriptionId { get; set; }
        /// <summary>
        /// Each navigation property is bound to the key column with the same name, so the three key
        /// columns also serve as the foreign keys.
        /// </summary>
        [ForeignKey("SubscriptionId")]
        public virtual SubscriptionData Subscription { get; set; }
        [ForeignKey("RoleId")]
        public virtual RoleData Role { get; set; }
        [ForeignKey("UserIdentityId")]
        public virtual UserIdentity Identity { get; set; }

        // Implements IUserIdentitySubscriptionRoleInfo.GetSubscription
        public ISubscriptionData GetSubscription()
        {
            // Returns the navigation property unchanged; like the other getters, its value depends
            // on the related row being loaded.
            return Subscription;
        }

        // Implements IUserIdentitySubscriptionRoleInfo.GetRole
        public IRoleInfo GetRole()
        {
            return Role;
        }

        // Implements IUserIdentitySubscriptionRoleInfo.GetUserIdentity
        public IUserIdentityInfo GetUserIdentity()
        {
            return Identity;
        }
    }
}
