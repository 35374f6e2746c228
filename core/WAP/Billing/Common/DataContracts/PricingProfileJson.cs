/*
 * Pricing profile form with its per-resource prices held in the Resources list and linked base
 * profiles as a single string; it implements IPricingProfileData and IPricingProfile and can be
 * filled from any IPricingProfileData.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using SelbeLix.WAP.Billing.Common.Contracts;

namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    public class PricingProfileJson : IPricingProfileData, IPricingProfile
    {
        /// <summary>
        /// Implemented explicitly, so Id is reachable only through an IPricingProfileData reference
        /// and does not appear among the class's public properties seen by reflection-based
        /// serializers.
        /// </summary>
        int IPricingProfileData.Id { get; set; }

        public string ProfileName { get; set; }

        public string Region { get; set; }

        public string CatalogName { get; set; }

        public double CatalogSequenceNumber { get; set; }

        public string CatalogAmount { get; set; }

        public string Advertisement { get; set; }

        public decimal MonthlyFee { get; set; }

        public decimal OneTimeFee { get; set; }

        public decimal IncludedMonthlyCreditAmount { get; set; }

        public PaymentFrequencies PaymentFrequency { get; set; }
        public string PaymentFrequencyString { get; set; }

        public string ISOCurrencySymbol { get; set; }

        public string CurrencySymbol { get; set; }

        public decimal PromoCredit { get; set; }

        public double PromoPercent { get; set; }

        public double PromoPeriod { get; set; }

        public double MinimumCommitmentDuration { get; set; }

        public decimal MarkupPercent { get; set; }

        public bool ApplyMarkupOnlyToBasePP { get; set; }

        public bool IsAggregateBaseMarkups { get; set; }

        public bool IsMonthlyPromoPeriod { get; set; }

        public PromotionTypeEnum PromotionType { get; set; }

        /// <summary>
        /// NotMapped tells Entity Framework to leave this property out of the database mapping; the
        /// other string twins carry no such attribute.
        /// </summary>
        [NotMapped]
        public string PromotionTypeString { get; set; }

        public string Terms { get; set; }

        public bool IsShowOnlyTerms { get; set; }

        public bool IsDeleted { get; set; }

        public bool IsStandardTaxRateApplicable { get; set; }

        public bool IsMinimumMonthlyFeeApplicable { get; set; }

        public PlanTypeEnum PlanType { get; set; }
        public string PlanTypeString { get; set; }

        public List<MeteredResourcePriceJson> Resources { get; set; }

        public PricingProfileTypeEnum PricingProfileType { get; set; }
        public string PricingProfileTypeString { get; set; }

        public bool PromoCreditInPercentage { get; set; }

        public string LinkedBaseProfiles { get; set; }

        /// <summary>
        /// Yields nothing; entries in Resources are not returned through it.
        /// </summary>
        public IEnumerable<IMeteredResourcePricingData> GetMeteredResourcePricing()
        {
            yield break;
        }

        /// <summary>
        /// Starts Resources as an empty list so it is not null after construction.
        /// </summary>
        public PricingProfileJson()
        {
            Resources = new List<MeteredResourcePriceJson>();
        }

        /// <summary>
        /// Chains to the default constructor so Resources exists before DataMapper.Map runs.
        /// </summary>
        public PricingProfileJson(IPricingProfileData pp) : this()
        {
            DataMapper.Map(pp, this);
        }
    }
}
