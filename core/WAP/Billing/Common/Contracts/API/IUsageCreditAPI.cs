/*
 * Credit operations per user: add a decimal amount, read the current balance, and list credit info
 * with no filter.
 */
using SelbeLix.WAP.Billing.Common.OutData;
using System;
using System.Collections.Generic;

namespace SelbeLix.WAP.Billing.Common.Contracts.API
{
    public interface IUsageCreditAPI
    {
        void AddUserCredit(String userId, Decimal money);
        Decimal GetCurrentBalance(String userId);

        List<UserCreditsInfo> ListUserCredits();
    }
}
