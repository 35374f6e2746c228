/*
 * Carries the input fields of a pricing profile, covering catalog text, region, fees, promotion,
 * currency, terms, markup and profile type, and implements both IPricingProfileData and
 * IPricingProfile. Each enum property has a string twin that is set on its own; nothing here keeps
 * the two in step. Unlike PricingProfileJson it lists linked base profiles as integer ids, carries
 * flags about existing subscriptions, and yields no metered resource prices.
 */
using System.Collections.Generic;
using SelbeLix.WAP.Billing.Common.Contracts;

namespace SelbeLix.WAP.Billing.Common.DataContracts
{   
    public class PricingProfileIn : IPricingProfileData, IPricingProfile
    {
        public int Id { get; set; }

        public string ProfileName { get; set; }

        /// <summary>
        /// Not initialized, so it is null until a caller assigns a list.
        /// </summary>
        public List<int> BasePricingProfileIds { get; set; }

        public string CatalogName { get; set; }

        public double CatalogSequenceNumber { get; set; }

        public string CatalogAmount { get; set; }

        public string Advertisement { get; set; }

        public string Region { get; set; }

        public decimal MonthlyFee { get; set; }

        public decimal OneTimeFee { get; set; }

        public decimal IncludedMonthlyCreditAmount { get; set; }

        public decimal PromoCredit { get; set; }

        public double PromoPercent { get; set; }

        public double PromoPeriod { get; set; }

        public bool IsMonthlyPromoPeriod { get; set; }

        public PromotionTypeEnum PromotionType { get; set; }
        public string PromotionTypeString { get; set; }

        public PaymentFrequencies PaymentFrequency { get; set; }
        public string PaymentFrequencyString { get; set; }

        public string ISOCurrencySymbol { get; set; }

        public string CurrencySymbol { get; set; }

        public string Terms { get; set; }

        public bool IsShowOnlyTerms { get; set; }

        public bool IsDeleted { get; set; }

        public bool IsStandardTaxRateApplicable { get; set; }

        public bool IsMinimumMonthlyFeeApplicable { get; set; }

        public bool UpdateExistingSubscriptions { get; set; }

        public double MinimumCommitmentDuration { get; set; }

        public decimal MarkupPercent { get; set; }
        public bool ApplyMarkupOnlyToBasePP { get; set; }
        public bool IsAggregateBaseMarkups { get; set; }

        public PricingProfileTypeEnum PricingProfileType { get; set; }
        public string PricingProfileTypeString { get; set; }

        public bool AddOneTimeFeeForExistingSubscriptions { get; set; }

        public bool PromoCreditInPercentage { get; set; }

        /// <summary>
        /// An iterator with only yield break, so enumerating it always gives an empty sequence.
        /// </summary>
        public IEnumerable<IMeteredResourcePricingData> GetMeteredResourcePricing()
        {
            yield break;
        }
    }
}
