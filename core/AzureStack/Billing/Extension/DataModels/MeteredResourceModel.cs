/*
 * Describes the price of one metered resource: unit price, minimum fee, credits, filter, region,
 * tier discount and effective dates. UnitMultiplierFormula and CustomFormula sit behind one
 * Formula property, and CustomFormula alone decides which is active. Filter key and value are
 * views of the first FilterProperties entry.
 */
using SelbeLix.WAP.Billing.Common.DataContracts;
using Microsoft.Portal.TypeMetadata;
using System;
using System.Collections.Generic;
using System.Linq;
using SelbeLix.WAP.Billing.Common;

namespace SelbeLix.AzureStack.Billing.Extension.DataModels
{
    [TypeMetadataModel(typeof(MeteredResourceModel), "BillingExtension.DataModels")]
    public sealed class MeteredResourceModel
    {
        /// <summary>
        /// The constant region name "default"; nothing in this class assigns it to Region.
        /// </summary>
        public const string DefaultRegion = "default";

        public string ProviderName { get; set; }
        public long Id { get; set; }
        public int? PricingProfileId { get; set; }
        public string ServiceType { get; set; }
        public string MeteredResourceName { get; set; }
        public string MeteredResourceDisplayName { get; set; }
        public decimal MonthlyUnitPrice { get; set; }
        public decimal MinimumMonthlyFee { get; set; }
        public string UnitDisplayName { get; set; }

        public double UnitMultiplier 
        { 
            get; set; 
        }

        public string UnitMultiplierFormula { get; set; }

        public string CustomFormula { get; set; }


        public double MonthlyUnitCredits { get; set; }
        public double PromoUnitCredits { get; set; }
        public double PromoPeriod { get; set; }

        /// <summary>
        /// FilterProperties and FilterPropertiesJson are independent; neither is derived from the
        /// other here.
        /// </summary>
        public IDictionary<string, string> FilterProperties { get; set; }

        public string FilterPropertiesJson { get; set; }

        public string FilterPropertyKey
        {
            get
            {
                // When IsNullOrEmpty reports the dictionary missing or empty, an empty string is
                // returned; otherwise the first enumerated pair's key is used, so with several
                // entries the choice follows the dictionary's enumeration order.
                if (FilterProperties.IsNullOrEmpty())
                {
                    return string.Empty;
                }

                return FilterProperties.FirstOrDefault().Key;
            }
            set
            {
                // Don't do anything. This property is added only for the UI.
            }
        }

        public string FilterPropertyValue
        {
            get
            {
                if (FilterProperties.IsNullOrEmpty())
                {
                    return string.Empty;
                }

                return FilterProperties.FirstOrDefault().Value;
            }
            set
            {
                // Don't do anything. This property is added only for the UI.
            }
        }

        public string ConditionsExpression { get; set; }
        
        /// <summary>
        /// Azure Stack region for which the pricing is applicable.
        /// </summary>
        public string Region { get; set; }


        /// <summary>
        /// Json representation of TierDiscount object.
        /// </summary>
        public string TierDiscountJson { get; set; }

        /// <summary>
        /// TierDiscount and TierDiscountJson are separate; nothing here keeps them in step.
        /// </summary>
        public TierDiscountModel TierDiscount { get; set; }

        public DateTime EffectiveStartDate { get; set; }

        public DateTime EffectiveEndDate { get; set; }

        public bool IsCollectionEnabled { get; set; }

        /// <summary>
        /// The getter looks only at CustomFormula and is true when it is null or empty. Setting
        /// true clears CustomFormula; setting false only resets UnitMultiplierFormula to "1", so
        /// the getter stays true until CustomFormula gets a non-empty value.
        /// </summary>
        public bool IsUnitFormula 
        { 
            get
            {
                return string.IsNullOrEmpty(CustomFormula);
            }
            set
            {
                if (value)
                {
                    this.CustomFormula = null;
                }
                else
                {
                    this.UnitMultiplierFormula = "1";
                }
            }
        }
        public MeteredResourceModel()
        {

        }

        /// <summary>
        /// Returns UnitMultiplierFormula while CustomFormula is empty, otherwise CustomFormula.
        /// </summary>
        public string Formula
        {
            get
            {
                if (this.IsUnitFormula)
                {
                    return UnitMultiplierFormula;
                }

                return CustomFormula;
            }
            // The target is chosen from CustomFormula before this write: with it null, "x/1024"
            // goes to UnitMultiplierFormula; with it "a+b", "a*2" replaces it and
            // UnitMultiplierFormula becomes "1". Switching to a custom formula therefore needs
            // CustomFormula assigned directly first.
            set
            {
                if (this.IsUnitFormula)
                {
                    this.UnitMultiplierFormula = value;
                    this.CustomFormula = null;
                }
                else
                {
                    this.UnitMultiplierFormula = "1";
                    this.CustomFormula = value;
                }
            }
        }
        /// <summary>
        /// Builds the model from a MeteredResourcePricingOut through DataMapper.Map, with no
        /// further adjustments here.
        /// </summary>
        public MeteredResourceModel(MeteredResourcePricingOut input)
        {
            DataMapper.Map<MeteredResourcePricingOut, MeteredResourceModel>(input, this);
        }
    }
}
