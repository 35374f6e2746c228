/*
 * Contract for a named user group tied to a subscription id; the subscription name and member list
 * have getters only.
 */
namespace SelbeLix.WAP.VConnect.DataContracts.UserGroups
{
    using System.Collections.Generic;

    public interface IUserGroupInfo
    {
        long Id { get; set; }
        string GroupName { get; set; }
        string SubscriptionId { get; set; }
        string SubscriptionName { get; }
        IEnumerable<IUserGroupUsersInfo> GroupUsers { get; }
    }
}
