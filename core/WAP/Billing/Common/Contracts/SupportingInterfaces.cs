/*
 * Declares the pricing and profile contracts. The main one prices a metered resource with a unit
 * price, a unit multiplier and its formulas, credits, a promotion period, a date range, a region,
 * filters and a tier discount, and it has a stored form. Smaller interfaces cover a subscription's
 * billing profile, an add-on attached to a plan, a profile name, and agent master details.
 */
using SelbeLix.WAP.Billing.Common.DataContracts;
using System;
using System.Collections.Generic;

namespace SelbeLix.WAP.Billing.Common.Contracts
{
    /// <summary>
    /// UnitMultiplierFormula and CustomFormula hold formula text beside the numeric UnitMultiplier,
    /// and FilterProperties is a string-to-string dictionary.
    /// </summary>
    public interface IMeteredResourcePricing
    {
        String ProviderName { get; set; }
        String ServiceType { get; set; }
        String MeteredResourceName { get; set; }
        String MeteredResourceDisplayName { get; set; }
        DateTime EffectiveEndDate { get; set; }
        DateTime EffectiveStartDate { get; set; }
        decimal MonthlyUnitPrice { get; set; }
        String Region { get; set; }
        String UnitDisplayName { get; set; }
        double UnitMultiplier { get; set; }
        string UnitMultiplierFormula { get; set; }
        string CustomFormula { get; set; }
        double MonthlyUnitCredits { get; set; }
        double PromoUnitCredits { get; set; }
        double PromoPeriod { get; set; }

        bool IsCollectionEnabled { get; set; }

        RawUsageRecordTypeEnum RecordType { get; set; }

        string RecordTypeString { get; set; }

        IDictionary<string,string> FilterProperties { get; set; }

        string ConditionsExpression { get; set; }

        TierDiscount TierDiscount { get; set; }
    }

    /// <summary>
    /// Redeclares every base member with new, hiding the inherited ones, so one public property of
    /// each name in an implementing class meets both declarations. It adds Id, a nullable
    /// PricingProfileId, MinimumMonthlyFee, parsed formula forms, and JSON forms of the filters and
    /// tier discount.
    /// </summary>
    public interface IMeteredResourcePricingData : IMeteredResourcePricing
    {
        long Id { get; set; }

        /// <summary>
        /// Nullable, so a pricing row can exist without a profile id.
        /// </summary>
        int? PricingProfileId { get; set; }

        new string ProviderName { get; set; }
        new string ServiceType { get; set; }
        new string MeteredResourceName { get; set; }
        new string MeteredResourceDisplayName { get; set; }

        new decimal MonthlyUnitPrice { get; set; }

        decimal MinimumMonthlyFee { get; set; }

        new string UnitDisplayName { get; set; }

        new double UnitMultiplier { get; set; }

        new string UnitMultiplierFormula { get; set; }

        new string CustomFormula { get; set; }

        /// <summary>
        /// The parsed counterpart of UnitMultiplierFormula, next to the text form.
        /// </summary>
        UnitMultiplierFormulaParsed UnitMultiplierFormulaParsed { get; set; }

        /// <summary>
        /// Typed as dynamic, so member access on it is bound at run time, and a wrong member name
        /// fails only when that code runs.
        /// </summary>
        dynamic CustomFormulaParsed { get; set; }

        new double MonthlyUnitCredits { get; set; }

        new double PromoUnitCredits { get; set; }

        new double PromoPeriod { get; set; }

        new IDictionary<string, string> FilterProperties { get; set; }

        /// <summary>
        /// The JSON form of FilterProperties, as TierDiscountJson is for TierDiscount.
        /// </summary>
        string FilterPropertiesJson { get; set; }

        new string ConditionsExpression { get; set; }

        new string Region { get; set; }

        new DateTime EffectiveStartDate { get; set; }
        new DateTime EffectiveEndDate { get; set; }

        new bool IsCollectionEnabled { get; set; }

        new RawUsageRecordTypeEnum RecordType { get; set; }

        new string RecordTypeString { get; set; }

        string TierDiscountJson { get; set; }

        new TierDiscount TierDiscount { get; set; }


    }

    /// <summary>
    /// Carries the stored BillingProfileId and a method that returns an ITenantBasicProfile.
    /// </summary>
    public interface IBillingProfile
    {
        string SubscriptionId { get; set; }
        string SubscriptionName { get; set; }
        long BillingProfileId { get; set; }
        ITenantBasicProfile GetBillingProfile();
    }

    public interface IPlanAddOnReference
    {
        string AddOnId { get; set; }

        string AddOnInstanceId { get; set; }

        /// <summary>
        /// Nullable, so an add-on reference can have no acquisition time.
        /// </summary>
        DateTime? AcquisitionTime { get; set; }
    
    }

    public interface IPricingProfile
    {
        string ProfileName { get; set; }
    }

    #region Agent

    /// <summary>
    /// Holds a type, an identifier and an expiration time, grouped under the Agent region.
    /// </summary>
    public interface IMasterDetails
    {
        string Type { get; set; }

        string Identifier { get; set; }

        DateTime ExpirationTime { get; set; }
    }

    #endregion
}
