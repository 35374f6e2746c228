using System.Collections.Generic;

namespace SelbeLix.WAP.Billing.Persistence.Sql
{
    /// <summary>
    /// Account admins split by the state of their subscriptions, as BillingDbContext.GetUserIdList
    /// fills it: every user with any subscription, the active ones and the deleted ones.
    /// </summary>
    public class UserIdList
    {
        public List<string> AvailableUserIdList { get; set; }
        public List<string> ActiveUserIdList { get; set; }
        public List<string> DeletedUserIdList { get; set; }
    }
}
