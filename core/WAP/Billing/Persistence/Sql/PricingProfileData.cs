namespace SelbeLix.WAP.Billing.Persistence.Sql
{
    using SelbeLix.WAP.Billing.Common;
    using SelbeLix.WAP.Billing.Common.Contracts;
    using SelbeLix.WAP.Billing.Common.DataContracts;

    using Newtonsoft.Json;

    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.Linq;
    using System;

    /// <summary>
    /// Pricing Profile Data
    /// </summary>
    [Table("PricingProfiles")]
    public class PricingProfileData :
        IPricingProfileData
    {
        /// <summary>
        /// Default name of the pricing profile.
        /// </summary>
        public const string DefaultProfileName = "default";

        /// <summary>
        /// Gets or sets the unique identifier
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the name of the pricing profile.
        /// </summary>
        [MaxLength(128)]
        public string ProfileName { get; set; }

        /// <summary>
        /// Gets or sets the name of the catalog.
        /// </summary>
        /// <value>
        /// The name of the catalog.
        /// </value>
        [MaxLength(128)]
        public string CatalogName { get; set; }

        /// <summary>
        /// Gets or sets the catalog sequence number.
        /// </summary>
        /// <value>
        /// The catalog sequence number.
        /// </value>
        public double CatalogSequenceNumber { get; set; }

        /// <summary>
        /// Gets or sets the catalog amount.
        /// </summary>
        /// <value>
        /// The catalog amount.
        /// </value>
        [MaxLength(128)]
        public string CatalogAmount { get; set; }

        /// <summary>
        /// Gets or sets the advertisement.
        /// </summary>
        /// <value>
        /// The advertisement.
        /// </value>
        public string Advertisement { get; set; }

        /// <summary>
        /// Gets the metered resource pricing
        /// </summary>
        [InverseProperty("PricingProfile")]
        [JsonIgnore]
        public virtual ICollection<MeteredResourcePricingData> MeteredResourcePricing { get; set; }

        /// <summary>
        /// Gets or sets the region.
        /// </summary>
        /// <value>
        /// The region.
        /// </value>
        [MaxLength(128)]
        public string Region { get; set; }

        /// <summary>
        /// Gets or sets the monthly fee.
        /// </summary>
        public decimal MonthlyFee { get; set; }

        /// <summary>
        /// Gets or sets the one time fee.
        /// </summary>
        public decimal OneTimeFee { get; set; }

        /// <summary>
        /// The incluced monthly credit amount.
        /// </summary>
        public decimal IncludedMonthlyCreditAmount { get; set; }

        /// <summary>
        /// Gets or sets the promo credit.
        /// </summary>
        /// <value>
        /// The promo credit.
        /// </value>
        public decimal PromoCredit { get; set; }

        /// <summary>
        /// Gets or sets the promo percent.
        /// </summary>
        /// <value>
        /// The promo percent.
        /// </value>
        public double PromoPercent { get; set; }

        /// <summary>
        /// Gets or sets the promo period.
        /// </summary>
        /// <value>
        /// The promo period.
        /// </value>
        public double PromoPeriod { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is monthly promo period.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is monthly promo period; otherwise, <c>false</c>.
        /// </value>
        public bool IsMonthlyPromoPeriod { get; set; }

        /// <summary>
        /// Gets or sets the minimum commitment duration.
        /// </summary>
        /// <value>
        /// The minimum commitment duration.
        /// </value>
        public double MinimumCommitmentDuration { get; set; }

        /// <summary>
        /// Gets or sets the type of the promotion.
        /// </summary>
        [NotMapped]
        public PromotionTypeEnum PromotionType { get; set; }

        /// <summary>
        /// Gets or sets the promotion type string.  Used to indirectly set the
        /// PromotionType.
        /// </summary>
        [MaxLength(128)]
        public string PromotionTypeString
        {
            // The column holds the enum name, so renaming an enum member orphans rows already
            // stored under the old name.
            get
            {
                return PromotionType.ToString();
            }
            set
            {
                // A NULL column leaves PromotionType at its default value.
                if (value == null)
                {
                    return;
                }

                PromotionTypeEnum promotionType;
                // Unknown names are ignored silently and keep the previous value.
                if (Enum.TryParse(value, out promotionType))
                {
                    PromotionType = promotionType;
                }
            }
        }

        /// <summary>
        /// Gets or sets the payment frequency.
        /// </summary>
        public PaymentFrequencies PaymentFrequency { get; set; }

        /// <summary>
        /// Gets or sets the payment frequency string.
        /// </summary>
        [MaxLength(128)]
        public string PaymentFrequencyString
        {
            // Stored as text by enum name; PaymentFrequency itself is mapped too, unlike
            // PromotionType, which is marked NotMapped.
            get
            {
                return PaymentFrequency.ToString();
            }
            set
            {
                PaymentFrequencies pymtFrq;

                // A null or unparseable value keeps the current PaymentFrequency.
                if (value != null && Enum.TryParse(value, out pymtFrq))
                {
                    PaymentFrequency = pymtFrq;
                }
            }
        }

        /// <summary>
        /// Gets or sets the iso currency symbol.
        /// </summary>
        [MaxLength(20)]
        public string ISOCurrencySymbol { get; set; }

        /// <summary>
        /// Gets or sets the currency symbol.
        /// </summary>
        [MaxLength(10)]
        public string CurrencySymbol { get; set; }

        /// <summary>
        /// Gets or sets the terms.
        /// </summary>
        /// <value>
        /// The terms.
        /// </value>
        public string Terms { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is show only terms.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is show only terms; otherwise, <c>false</c>.
        /// </value>
        public bool IsShowOnlyTerms { get; set; }

        /// <summary>
        /// A value indicating whether this instance is deleted.
        /// </summary>
        public bool IsDeleted { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is standard tax rate applicable.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is standard tax rate applicable; otherwise, <c>false</c>.
        /// </value>
        public bool IsStandardTaxRateApplicable { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is minimum monthly fee applicable.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is minimum monthly fee applicable; otherwise, <c>false</c>.
        /// </value>
        public bool IsMinimumMonthlyFeeApplicable { get; set; }

        /// <summary>
        /// Markup percent.
        /// </summary>
        public decimal MarkupPercent { get; set; }

        /// <summary>
        /// Apply Markup only to base pricing profile.
        /// </summary>
        public bool ApplyMarkupOnlyToBasePP { get; set; }

        /// <summary>
        /// Aggregate base pricing profile markups.
        /// </summary>
        public bool IsAggregateBaseMarkups { get; set; }

        /// <summary>
        /// A value indicating whether the promo credit is given in percentage.
        /// </summary>
        public bool PromoCreditInPercentage { get; set; }

        /// <summary>
        /// Gets or sets the type of the plan.
        /// </summary>
        /// <value>
        /// The type of the plan.
        /// </value>
        public PlanTypeEnum PlanType { get; set; }

        /// <summary>
        /// Gets or sets the plan type string.
        /// </summary>
        /// <value>
        /// The plan type string.
        /// </value>
        [MaxLength(128)]
        public string PlanTypeString
        {
            // Stored by enum name; renaming a member breaks rows already stored.
            get
            {
                return PlanType.ToString();
            }
            set
            {
                // A NULL column keeps the default PlanType.
                if (value == null)
                {
                    return;
                }

                PlanTypeEnum planType;
                if (Enum.TryParse(value, out planType))
                {
                    PlanType = planType;
                }
            }
        }

        /// <summary>
        /// Gets or sets the type of the pricing profile.
        /// </summary>
        /// <value>
        /// The type of the pricing profile.
        /// </value>
        public PricingProfileTypeEnum PricingProfileType { get; set; }

        /// <summary>
        /// Gets or sets the pricing profile type string.
        /// </summary>
        /// <value>
        /// The pricing profile type string.
        /// </value>
        [MaxLength(128)]
        public string PricingProfileTypeString
        {
            // Stored by enum name, the same as the other enum string columns in this class.
            get
            {
                return PricingProfileType.ToString();
            }
            set
            {
                // A NULL column keeps the default PricingProfileType; unknown names are also
                // ignored below.
                if (value == null)
                {
                    return;
                }

                PricingProfileTypeEnum pricingProfileType;
                if (Enum.TryParse(value, out pricingProfileType))
                {
                    PricingProfileType = pricingProfileType;
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PricingProfileData"/> class.
        /// </summary>
        public PricingProfileData()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PricingProfileData"/> class.
        /// </summary>
        /// <param name="pricingData">The pricing data.</param>
        public PricingProfileData(IPricingProfileData pricingData)
        {
            // Scalar values are mapped first; the child pricing rows are built separately below.
            DataMapper.Map(pricingData, this);
            // Read from the source contract rather than from this entity, so the children come
            // from the caller's data.
            var meteredResourcePricing = pricingData.GetMeteredResourcePricing();
            // A null source collection leaves MeteredResourcePricing null instead of an empty
            // list.
            if (meteredResourcePricing != null)
            {
                // Each child is built through the copy constructor, so it skips that class's
                // defaults and takes only the mapped values.
                this.MeteredResourcePricing =
                    meteredResourcePricing.Select(
                        data => new MeteredResourcePricingData(data)).
                        ToList();
            }
        }

        /// <summary>
        /// Gets the promotion details.
        /// </summary>
        /// <returns>Promotion details data contract for this profile</returns>
        public PromotionDetails GetPromotionDetails()
        {
            // Only promotion type, credit and period are passed on; percent, monthly flag and
            // commitment are left out.
            return new PromotionDetails(
                this.PromotionType,
                this.PromoCredit,
                this.PromoPeriod);
        }

        #region " Methods "

        /// <summary>
        /// Gets the metered resource pricing.
        /// </summary>
        /// <returns>Returns metered resource pricing for this pricing profile</returns>
        public IEnumerable<IMeteredResourcePricingData> GetMeteredResourcePricing()
        {
            // Returns the navigation collection itself, which may be null when it was never set or
            // loaded.
            return this.MeteredResourcePricing;
        }
        #endregion
    }
}
