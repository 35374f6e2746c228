/*
 * Manages per-user credit balances in an ISO currency. It adds or updates credits, reads a
 * balance, and lists credits and user ids. It also finds credit rows not notified for a given time
 * and alert rule id.
 */
using System;
using System.Collections.Generic;

namespace SelbeLix.WAP.Billing.Common.Contracts
{
    public interface IUsageCreditsRepository : IRepository
    {
        void AddUserCredit(String userId, String isoCurrencySymbol, Decimal money, Boolean isLowCreditsCheckerEnabled, String initiatedBy);

        void UpdateUserCredits(String userId, String isoCurrencySymbol, 
                                            Decimal creditValue, Boolean isLowCreditsCheckerEnabled,
                                            String initiatedBy);

        Decimal GetCurrentBalance(string userId);

        List<UserCreditsInfo> ListUserCredits();

        Dictionary<String, List<String>> ListUserIds();

        Dictionary<String, List<String>> ListEligibileUsersForAddingCredits();

        /// <summary>
        /// alertRuleId is a long, matching the type of IUserCreditsData.LastNotifiedAlertRuleId.
        /// </summary>
        List<IUserCreditsData> GetUserCreditsNotNotifiedFor(DateTime time, long alertRuleId);
    }
}
