/*
 * Links an identity to a role within one resource group by their ids; the Get methods return the
 * referenced objects themselves.
 */
namespace SelbeLix.WAP.VConnect.DataContracts.Roles
{
    using SelbeLix.WAP.VConnect.DataContracts.ResourceGroups;

    public interface IUserIdentityResourceGroupRoleInfo
    {
        long UserIdentityId { get; set; }
        long RoleId { get; set; }
        long ResourceGroupId { get; set; }
        IResourceGroupInfo GetResourceGroup();
        IRoleInfo GetRole();
        IUserIdentityInfo GetUserIdentity();
    }
}
