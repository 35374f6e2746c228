/*
 * Declares the full, settable shape of a pricing profile on top of IPricingProfile: fees,
 * currency, promotion, terms, tax, commitment and markup settings. IPricingRepository takes and
 * returns these objects, ISubscriptionData.GetPricingProfile returns one, and IUsageRepository
 * selects them with expression predicates.
 */
namespace SelbeLix.WAP.Billing.Common.Contracts
{
    public interface IPricingProfileData : IPricingProfile
    {
        System.Int32 Id { get; set; }
        System.String Region { get; set; }
        System.String CatalogName { get; set; }
        System.Double CatalogSequenceNumber { get; set; }
        System.String CatalogAmount { get; set; }
        System.String Advertisement { get; set; }
        System.Decimal MonthlyFee { get; set; }
        System.Decimal OneTimeFee { get; set; }
        System.Decimal IncludedMonthlyCreditAmount { get; set; }
        /// <summary>
        /// Several values come as a pair of an enum and a String: PaymentFrequency, PromotionType
        /// and PricingProfileType. Nothing declared here ties the two, so code that sets one sets
        /// the other itself.
        /// </summary>
        SelbeLix.WAP.Billing.Common.Contracts.PaymentFrequencies PaymentFrequency { get; set; }
        System.String PaymentFrequencyString { get; set; }
        System.String ISOCurrencySymbol { get; set; }
        System.String CurrencySymbol { get; set; }
        /// <summary>
        /// PromoCredit is Decimal, while PromoPercent and PromoPeriod are Double, and
        /// PromoCreditInPercentage is a separate Boolean.
        /// </summary>
        System.Decimal PromoCredit { get; set; }
        System.Double PromoPercent { get; set; }
        System.Double PromoPeriod { get; set; }
        System.Boolean IsMonthlyPromoPeriod { get; set; }
            SelbeLix.WAP.Billing.Common.Contracts.PromotionTypeEnum PromotionType { get; set; }
        System.String PromotionTypeString { get; set; }
        System.String Terms { get; set; }
        System.Boolean IsShowOnlyTerms { get; set; }
        System.Boolean IsDeleted { get; set; }
        System.Boolean IsStandardTaxRateApplicable { get; set; }
        System.Double MinimumCommitmentDuration { get; set; }
        System.Boolean IsMinimumMonthlyFeeApplicable { get; set; }
        System.Decimal MarkupPercent { get; set; }
        System.Boolean ApplyMarkupOnlyToBasePP { get; set; }
        System.Boolean IsAggregateBaseMarkups { get; set; }
        SelbeLix.WAP.Billing.Common.Contracts.PricingProfileTypeEnum PricingProfileType { get; set; }
        System.String PricingProfileTypeString { get; set; }
        System.Boolean PromoCreditInPercentage { get; set; }
        /// <summary>
        /// Metered prices come through a method rather than a settable property, so none of the
        /// setters above carry them.
        /// </summary>
        System.Collections.Generic.IEnumerable<SelbeLix.WAP.Billing.Common.Contracts.IMeteredResourcePricingData> GetMeteredResourcePricing();
    }
}
