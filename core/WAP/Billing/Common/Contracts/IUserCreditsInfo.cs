/*
 * Per-user credit record holding the balance, its ISO currency symbol, and a flag for the
 * low-credits checker.
 */
namespace SelbeLix.WAP.Billing.Common.Contracts
{
    public interface IUserCreditsInfo
    {
        string UserId { get; set; }

        decimal CreditBalance { get; set; }

        string ISOCurrencySymbol { get; set; }

        bool IsLowCreditsCheckerEnabled { get; set; }
    }
}
