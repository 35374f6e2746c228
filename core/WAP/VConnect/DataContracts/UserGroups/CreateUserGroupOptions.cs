/*
 * Lists the subscriptions offered when a user group is created.
 */
using System.Collections.Generic;
using SelbeLix.WAP.VConnect.Public.Contracts;

namespace SelbeLix.WAP.VConnect.DataContracts.UserGroups
{
    public class CreateUserGroupOptions
    {
        public List<SubscriptionInfo> Subscriptions { get; set; }
    }
}
