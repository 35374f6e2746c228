/*
 * Describes a role assignment on a resource group: the identity, identity type and role to apply,
 * the existing identity, type and role alongside them, and the group's subscription.
 */
namespace SelbeLix.WAP.VConnect.DataContracts.Roles
{
	public class ResourceGroupUserRoleInput
    {
        public long ResourceGroupId { get; set; }
        public string UserIdentity { get; set; }
        public IdentityType IdentityType { get; set; }
        public string RoleName { get; set; }

        public string ExistingIdentity { get; set; }
        public IdentityType ExistingIdentityType { get; set; }
        public string ExistingRoleName { get; set; }


        public string ResourceGroupSubscriptionId { get; set; }
    }
}
