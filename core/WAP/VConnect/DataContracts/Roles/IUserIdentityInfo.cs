/*
 * Contract for an identity, its type held as enum and string, exposing its resource group and
 * subscription role assignments through methods.
 */
namespace SelbeLix.WAP.VConnect.DataContracts.Roles
{
    using System.Collections.Generic;

    public interface IUserIdentityInfo
    {
        long Id { get; set; }
        string Identity { get; set; }
        IdentityType IdentityType { get; set; }
        string IdentityTypeString { get; set; }
        IEnumerable<IUserIdentityResourceGroupRoleInfo> GetResourceGroupRoles();
        IEnumerable<IUserIdentitySubscriptionRoleInfo> GetSubscriptionRoles();
    }
}
