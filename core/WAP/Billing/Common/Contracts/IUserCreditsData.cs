/*
 * Holds one user's credit balance in an ISO currency, with a low-credit check flag, created and
 * updated times, and the last notified time and alert rule id.
 */
using System;

namespace SelbeLix.WAP.Billing.Common.Contracts
{
    public interface IUserCreditsData : IUserCreditsInfo
    {
        Int32 Id { get; set; }

        System.String UserId { get; set; }
        
        System.String ISOCurrencySymbol { get; set; }

        System.Decimal CreditBalance { get; set; }

        Boolean IsLowCreditsCheckerEnabled { get; set; }

        DateTime CreatedTime { get; set; }

        DateTime LastUpdatedTime { get; set; }

        DateTime? LastNotifiedTime { get; set; }

        Int64 LastNotifiedAlertRuleId { get; set; }
    }
}
