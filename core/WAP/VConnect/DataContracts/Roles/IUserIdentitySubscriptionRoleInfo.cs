/*
 * Links an identity to a role within one subscription, keyed by a string subscription id; the Get
 * methods return the referenced objects.
 */
namespace SelbeLix.WAP.VConnect.DataContracts.Roles
{
    using SelbeLix.WAP.VConnect.Public.Contracts;

    public interface IUserIdentitySubscriptionRoleInfo
    {
        long UserIdentityId { get; set; }
        long RoleId { get; set; }
        string SubscriptionId { get; set; }
        ISubscriptionData GetSubscription();
        IRoleInfo GetRole();
        IUserIdentityInfo GetUserIdentity();
    }
}
