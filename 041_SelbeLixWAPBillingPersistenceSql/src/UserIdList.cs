using System.Collections.Generic;
using System.Linq;

namespace SelbeLix.WAP.Billing.Persistence.Sql
{
    /// <summary>
    /// Account admins split by the state of their subscriptions: active users have at least one
    /// subscription that is not deleted, deleted users have only deleted ones, and available users
    /// are both together (every user with any subscription).
    /// </summary>
    public class UserIdList
    {
        public List<string> ActiveUserIdList { get; set; }
        public List<string> DeletedUserIdList { get; set; }
        public List<string> AvailableUserIdList { get; set; }
    }

    public partial class BillingDbContext
    {
        public UserIdList GetUserIdList()
        {
            var activeUserIds = Subscriptions.Where(s => !s.IsDeleted).Select(s => s.AdminId).Distinct().ToList();
            var allUserIds = Subscriptions.Select(s => s.AdminId).Distinct().ToList();
            return new UserIdList
            {
                ActiveUserIdList = activeUserIds,
                DeletedUserIdList = allUserIds.Except(activeUserIds).ToList(),
                AvailableUserIdList = allUserIds
            };
        }
    }
}
