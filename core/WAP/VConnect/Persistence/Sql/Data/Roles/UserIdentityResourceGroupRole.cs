/*
 * Role assignment of a user identity on a resource group, keyed by UserIdentityId, RoleId and
 * ResourceGroupId together, so a user can hold a given role on a given group only once. Navigation
 * properties expose the three related rows, and the Get methods return them as interface types.
 */
using SelbeLix.WAP.VConnect.DataContracts.ResourceGroups;
using SelbeLix.WAP.VConnect.DataContracts.Roles;
using SelbeLix.WAP.VConnect.Persistence.Sql.Data.ResourceGroups;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelbeLix.WAP.VConnect.Persistence.Sql.Data.Roles
{
    [Table("UserIdentityResourceGroupRoles")]
    public class UserIdentityResourceGroupRole : IUserIdentityResourceGroupRoleInfo
    {
        [Key]
        [Column(Order = 1)]
        public long UserIdentityId { get; set; }
        [Key]
        [Column(Order = 2)]
        public long RoleId { get; set; }
        [Key]
        [Column(Order = 3)]
        public long ResourceGroupId { get; set; }
        /// <summary>
        /// Each navigation property uses the matching key column as its foreign key.
        /// </summary>
        [ForeignKey("ResourceGroupId")]
        public virtual ResourceGroupData ResourceGroup { get; set; }
        [ForeignKey("RoleId")]
        public virtual RoleData Role { get; set; }
        [ForeignKey("UserIdentityId")]
        public virtual UserIdentity Identity { get; set; }

        // Implements IUserIdentityResourceGroupRoleInfo.GetResourceGroup
        public IResourceGroupInfo GetResourceGroup()
        {
            return ResourceGroup;
        }

        // Implements IUserIdentityResourceGroupRoleInfo.GetRole
        public IRoleInfo GetRole()
        {
            return Role;
        }

        // Implements IUserIdentityResourceGroupRoleInfo.GetUserIdentity
        public IUserIdentityInfo GetUserIdentity()
        {
            return Identity;
        }

        /// <summary>
        /// Wraps this row in a UserIdentityResourceGroupRoleInfo data contract by passing it to
        /// that type's constructor.
        /// </summary>
        public UserIdentityResourceGroupRoleInfo ToDataContract()
        {
            return new UserIdentityResourceGroupRoleInfo(this);
        }
    }
}
