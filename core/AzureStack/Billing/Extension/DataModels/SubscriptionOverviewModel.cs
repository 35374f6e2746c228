/*
 * Summarizes one subscription for display: identity, offer, status and money amounts, each amount
 * except LastBilled paired with a string that prefixes the currency symbol.
 */
using Microsoft.Portal.TypeMetadata;

namespace SelbeLix.AzureStack.Billing.Extension.DataModels
{
    [TypeMetadataModel(typeof(SubscriptionOverviewModel), "BillingExtension.DataModels")]
    public class SubscriptionOverviewModel
    {
        public string SubscriptionId { get; set; }
        public string SubscriptionName { get; set; }
        public string LoggedInUserRole { get; set; }
        public string BillingPeriod { get; set; }

        public string OfferName  { get; set; }

        /// <summary>
        /// Currency and CurrencySymbol are set separately; the formatted strings use only
        /// CurrencySymbol.
        /// </summary>
        public string Currency { get; set; }


        public string CurrencySymbol { get; set; }
        public string OfferId { get; set; }
        public string Status  { get; set; }
        public decimal LastBilled  { get; set; }
        public decimal CreditBalance { get; set; }
        /// <summary>
        /// Each String property gives symbol, a space and the amount to two decimals: "€" with 12.5
        /// gives "€ 12.50"; a null symbol leaves a leading space, and the separator follows the
        /// current culture.
        /// </summary>
        public string CreditBalanceString { get { return $"{this.CurrencySymbol} {this.CreditBalance:0.00}"; } }
        public decimal RemainingCredits { get; set; }
        public string RemainingCreditsString { get { return $"{this.CurrencySymbol} {this.RemainingCredits:0.00}"; } }
        public decimal TotalCost { get; set; }
        public string TotalCostString { get { return $"{this.CurrencySymbol} {this.TotalCost:0.00}"; } }
        public decimal OfferCredits { get; set; }
        public string OfferCreditsString { get { return $"{this.CurrencySymbol} {this.OfferCredits:0.00}"; } }
        public decimal BillableCost { get; set; }
        public string BillableCostString { get { return $"{this.CurrencySymbol} {this.BillableCost:0.00}"; } }
        public decimal BillAmount { get; set; }
        public string BillAmountString { get { return $"{this.CurrencySymbol} {this.BillAmount:0.00}"; } }
        public decimal TaxAmount { get; set; }
        public string TaxAmountString { get { return $"{this.CurrencySymbol} {this.TaxAmount:0.00}"; } }

    }
}
