/*
 * Pricing profile: monthly and one-time fees, credits, promotion, commitment, payment frequency,
 * currency, terms, tax, minimum-fee and markup settings, plus ids of base profiles. Enum values
 * can be set from text through the two string properties, which treat bad input differently. The
 * copy constructor maps another profile's data and takes a list of its metered resource pricing,
 * which GetMeteredResourcePricing then returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelbeLix.WAP.Billing.Common.Contracts;

namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    public class PricingProfile : IPricingProfileData, IPricingProfile
    {
        /// <summary>
        /// Filled only by the copy constructor. After the parameterless constructor,
        /// GetMeteredResourcePricing returns null.
        /// </summary>
        private IEnumerable<IMeteredResourcePricingData> _mrp;

        #region Properties

        /// <summary>
        /// id is Id as text, name repeats id, and displayName returns ProfileName.
        /// </summary>
        public string id
        {
            get { return Id.ToString(); }
        }
        public int Id { get; set; }

        public string name
        {
            get { return id; }
        }
        public string displayName
        {
            get { return ProfileName; }
        }
        public string ProfileName { get; set; }

        public List<int> BasePricingProfileIds { get; set; }

        public string CatalogName { get; set; }

        public double CatalogSequenceNumber { get; set; }

        public string CatalogAmount { get; set; }

        public string Advertisement { get; set; }

        public string Type { get { return "SelbeLixBillingPricingProfile"; } }

        #region Explicitly Implemented Fields

        public string Region { get; set; }

        public decimal MonthlyFee { get; set; }

        public decimal OneTimeFee { get; set; }

        public decimal IncludedMonthlyCreditAmount { get; set; }

        public decimal PromoCredit { get; set; }

        public double PromoPercent { get; set; }

        public double PromoPeriod { get; set; }

        public double MinimumCommitmentDuration { get; set; }

        public bool IsMonthlyPromoPeriod { get; set; }

        public PromotionTypeEnum PromotionType { get; set; }

        /// <summary>
        /// Unlike the other two string properties, this one is a plain value with no link to
        /// PromotionType.
        /// </summary>
        public string PromotionTypeString { get; set; }


        public PaymentFrequencies PaymentFrequency { get; set; }

        /// <summary>
        /// Null or empty input is ignored. Otherwise parsing ignores case, so "monthly" and
        /// "Monthly" match the same member. A name that is not in the enum throws
        /// ArgumentException.
        /// </summary>
        public string PaymentFrequencyString
        {
            get { return PaymentFrequency.ToString(); }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    PaymentFrequency = (PaymentFrequencies)Enum.Parse(typeof(PaymentFrequencies), value, true);
                }
            }
        }

        public string ISOCurrencySymbol { get; set; }

        public string CurrencySymbol { get; set; }

        public string Terms { get; set; }

        public bool IsShowOnlyTerms { get; set; }

        public bool IsDeleted { get; set; }

        public bool IsStandardTaxRateApplicable { get; set; }

        public bool IsMinimumMonthlyFeeApplicable { get; set; }

        public decimal MarkupPercent { get; set; }

        public bool ApplyMarkupOnlyToBasePP { get; set; }

        public bool IsAggregateBaseMarkups { get; set; }

        public List<string> ProviderNames { get; set; }

        public PricingProfileTypeEnum PricingProfileType { get; set; }

        public string PricingProfileTypeString
        {
            get { return PricingProfileType.ToString(); }
            set
            {
                // Null is ignored here. Below, TryParse matches case exactly, and a failed parse
                // keeps the previous type instead of throwing.
                if (value == null)
                {
                    return;
                }


                PricingProfileTypeEnum pricingProfileTypeEnum;

                if (Enum.TryParse(value, out pricingProfileTypeEnum))
                {
                    PricingProfileType = pricingProfileTypeEnum;
                }
            }
        }

        public bool PromoCreditInPercentage { get; set; }
        #endregion

        #endregion

        #region Constructors

        public PricingProfile()
        {

        }

        public PricingProfile(IPricingProfileData pp)
        {
            DataMapper.Map(pp, this);

            // ToList enumerates the source once, so this profile keeps a fixed snapshot. Later
            // changes to the source do not show up.
            _mrp = pp.GetMeteredResourcePricing().ToList();
        }
        #endregion

        #region IPricingProfileData Interface implementation

        public IEnumerable<IMeteredResourcePricingData> GetMeteredResourcePricing()
        {
            return _mrp;
        }
        #endregion
    }
}
