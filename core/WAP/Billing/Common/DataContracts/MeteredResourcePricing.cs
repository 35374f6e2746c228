/*
 * Pricing rule for one metered resource: unit price, minimum fee, unit conversion, credits, promo,
 * filters, conditions, region, tier discount and an effective date range. The parameterless
 * constructor fills defaults. The other constructor copies an existing pricing through DataMapper
 * instead.
 */
using System;
using System.Collections.Generic;
using SelbeLix.WAP.Billing.Common.Contracts;

namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    public class MeteredResourcePricing : IMeteredResourcePricingData, IMeteredResourcePricing
    {
        /// <summary>
        /// Used as the Region default in the parameterless constructor.
        /// </summary>
        public const string DefaultRegion = "default";

        #region Properties

        public long Id { get; set; }


        public int? PricingProfileId { get; set; }

        public string ProviderName { get; set; }

        public string ServiceType { get; set; }

        public string MeteredResourceName { get; set; }

        public string MeteredResourceDisplayName { get; set; }

        public decimal MonthlyUnitPrice { get; set; }

        public decimal MinimumMonthlyFee { get; set; }

        public string UnitDisplayName { get; set; }

        public double UnitMultiplier { get; set; }

        public string UnitMultiplierFormula { get; set; }

        public string CustomFormula { get; set; }

        public double MonthlyUnitCredits { get; set; }

        public double PromoUnitCredits { get; set; }

        public double PromoPeriod { get; set; }

        public IDictionary<string, string> FilterProperties { get; set; }

        public string FilterPropertiesJson { get; set; }

        public string ConditionsExpression { get; set; }

        public string Region { get; set; }

        public string TierDiscountJson { get; set; }

        public TierDiscount TierDiscount { get; set; }

        public DateTime EffectiveStartDate { get; set; }

        public DateTime EffectiveEndDate { get; set; }

        public bool IsCollectionEnabled { get; set; }

        public RawUsageRecordTypeEnum RecordType { get; set; }

        public string RecordTypeString
        {
            get { return RecordType.ToString(); }
            // Only names or numbers that Enum.TryParse accepts, matching case exactly, change
            // RecordType. Anything else, including null, leaves the previous value in place.
            set
            {
                RawUsageRecordTypeEnum recordTypeEnum;

                if (Enum.TryParse(value, out recordTypeEnum))
                {
                    RecordType = recordTypeEnum;
                }
            }
        }
        #endregion

        #region Constructors

        public MeteredResourcePricing()
        {
            // A multiplier of 1 leaves units unscaled. The effective range spans the widest span
            // SqlDateTime allows, and filters start empty.
            UnitMultiplier = 1;

            EffectiveStartDate = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
            EffectiveEndDate = System.Data.SqlTypes.SqlDateTime.MaxValue.Value;
            Region = DefaultRegion;
            FilterProperties = new Dictionary<string, string>();
        }

        /// <summary>
        /// Does not chain to the parameterless constructor, so none of its defaults apply; every
        /// value comes from DataMapper.Map.
        /// </summary>
        public MeteredResourcePricing(IMeteredResourcePricingData pricingData)
        {
            DataMapper.Map(pricingData, this);
        }

        #endregion

        #region Explicit Interface Implementation

        /// <summary>
        /// Parsed forms of the formulas, reachable only through IMeteredResourcePricingData and
        /// stored in hidden auto-property fields.
        /// </summary>
        UnitMultiplierFormulaParsed IMeteredResourcePricingData.UnitMultiplierFormulaParsed { get; set; }

        object IMeteredResourcePricingData.CustomFormulaParsed { get; set; }

        #endregion
    }
}
