/*
 * One logged credit entry for a user, with a 64-bit id, amount and currency, who added it,
 * comments and creation time.
 */
using System;

namespace SelbeLix.WAP.Billing.Common.Contracts
{
    public interface IUserCreditsLogData
    {
        long Id { get; set; }

        string UserId { get; set; }

        string ISOCurrencySymbol { get; set; }

        decimal Amount { get; set; }

        string AddedBy { get; set; }

        string Comments { get; set; }

        DateTime CreatedTime { get; set; }
    }
}
