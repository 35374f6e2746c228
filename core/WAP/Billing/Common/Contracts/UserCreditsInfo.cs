namespace SelbeLix.WAP.Billing.Common.Contracts
{
    /// <summary>
    /// UserCreditsInfo is client side data object containing user's credits information.
    /// </summary>
    public class UserCreditsInfo
    {
        /// <summary>
        /// User id
        /// </summary>
        public string UserId { get; set; }

        /// <summary>
        /// User id which user can identify
        /// </summary>
        public string UserIdDisplayName { get; set; }

        /// <summary>
        /// Credit balance in user's account.
        /// </summary>
        public decimal CreditBalance { get; set; }

        /// <summary>
        /// Remaining credits in user's account.
        /// </summary>
        public decimal RemainingCredits { get; set; }

        /// <summary>
        /// True if Low Credits Checker is enabled.
        /// </summary>
        public bool IsLowCreditsCheckerEnabled { get; set; }

        /// <summary>
        /// Currency - $, ₹, €, £, ¥.
        /// </summary>
        public string ISOCurrencySymbol { get; set; }
    }
}
