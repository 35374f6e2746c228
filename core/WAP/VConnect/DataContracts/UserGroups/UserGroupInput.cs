/*
 * Holds a user group as a request shape and as a response shape. Users are given as a list of user
 * id strings.
 */
using System.Collections.Generic;
using System.Linq;
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.Public.Contracts;

namespace SelbeLix.WAP.VConnect.DataContracts.UserGroups
{

    public class UserGroupInput
    { 
        public long Id { get; set; }
        public string GroupName { get; set; }
        public string SubscriptionId { get; set; }
        public long ResourceGroupId { get; set; }

        public List<string> Users { get; set; }
    }

    public class UserGroupInfo
    { 
        public long Id { get; set; }
        public string GroupName { get; set; }
        public string SubscriptionId { get; set; }
        public string SubscriptionName { get; set; }
        public long ResourceGroupId { get; set; }

        public List<string> Users { get; set; }

        public UserGroupInfo()
        {

        }
        /// <summary>
        /// Does not chain to the parameterless constructor. Users is rebuilt from GroupUsers,
        /// keeping order and duplicates, which Map does not do.
        /// </summary>
        public UserGroupInfo(IUserGroupInfo data)
        {
            DataMapper.Map<IUserGroupInfo, UserGroupInfo>(data, this);
            // Builds a new list, so later changes to it do not reach the source's GroupUsers.
            this.Users = new List<string>(data.GroupUsers.Select(gp => gp.UserId));
        }
    }

}
