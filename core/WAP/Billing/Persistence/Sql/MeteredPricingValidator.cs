/*
 * Checks a metered resource price against a maximum read from the database and against its
 * formulas. The first failure throws a plain Exception with a message. Validate also writes back
 * to the object it checks. With a custom formula it forces UnitMultiplier to 1 and its formula to
 * "1"; otherwise it stores the multiplier parsed from UnitMultiplierFormula. A record therefore
 * passes only with exactly one effective formula.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql
{
    using System;
    using System.Data.Common;
    using System.Data.Entity;
    using System.Linq.Expressions;
    using System.ComponentModel.DataAnnotations;

    using Billing.Common.Contracts;

    using SelbeLix.Billing.Contracts;

    using SelbeLix.WAP.Billing.Common;

    using SelbeLix.WAP.Billing.Common.Pricing;
    using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Persistence.Sql;

    class MeteredPricingValidator
    {
        private readonly BillingDbContext billingDbContext;

        public MeteredPricingValidator(BillingDbContext billingDbContext)
        {
            this.billingDbContext = billingDbContext;
        }

        public void Validate(IMeteredResourcePricingData pricingData)
        {
            var maxMonthlyUnitPriceAllowed = this.billingDbContext.GetMaxMonthlyUnitPriceAllowedSetting();
            if (pricingData.MonthlyUnitPrice > maxMonthlyUnitPriceAllowed)
            {
                throw new Exception(String.Format("MonthlyUnitPrice: {0} is greater than the max allowed: {1}", 
                                                  pricingData.MonthlyUnitPrice,
                                                  maxMonthlyUnitPriceAllowed));
            }

            bool hasUnitMultiplierFormula = !String.IsNullOrWhiteSpace(pricingData.UnitMultiplierFormula);
            bool hasCustomFormula = !String.IsNullOrWhiteSpace(pricingData.CustomFormula);

            // A unit multiplier formula of "1" is neutral, so it may sit alongside a custom
            // formula; surrounding spaces are ignored.
            if (hasCustomFormula && hasUnitMultiplierFormula && pricingData.UnitMultiplierFormula.Trim() != "1")
            {
                throw new Exception("Both Unit Multiplier Formula and Custom Formula cannot be used together");
            }

            if (!hasUnitMultiplierFormula && !hasCustomFormula)
            {
                throw new Exception("Either Unit Multiplier Formula or Custom Formula needs to be set");
            } 

            if (hasCustomFormula)
            {
                // Resets the multiplier to its neutral value, leaving the record in the only state
                // allowed alongside a custom formula.
                pricingData.UnitMultiplier = 1;
                pricingData.UnitMultiplierFormula = "1";

                try
                {
                    // Parsed in validation mode only to surface errors; the result is discarded.
                    new PricingCustomFormulaCalculator().ParseExpression(pricingData.CustomFormula, pricingData, isForValidation: true);
                }
                catch(Exception ex)
                {
                    throw new Exception(String.Format("Invalid Custom Formala. Error: {0}", ex.Message));
                }
            }
            else
            {
                try
                {
                    // No usage record is passed, so the formula is evaluated from the pricing data
                    // alone.
                    var formulaParsed = new UnitMultiplierCalculator().ParseUnitMultiplier(pricingData.UnitMultiplierFormula, pricingData, 
                        usageRecord: null, forceSetVariables: false);
                    var unitMultiplier = pricingData.UnitMultiplier = formulaParsed.Value;

                    // Example: a monthly unit price of 10 with a multiplier of 3 gives 30, which
                    // fails when the allowed maximum is 25.
                    if (pricingData.MonthlyUnitPrice * (decimal)unitMultiplier > maxMonthlyUnitPriceAllowed)
                    {
                        throw new Exception(String.Format("MonthlyUnitPrice * UnitMultiplier: {0} * {1} is greater than the max allowed: {2}",
                                                           pricingData.MonthlyUnitPrice,
                                                           unitMultiplier,
                                                           maxMonthlyUnitPriceAllowed));
                    }
                }
                catch (Exception ex)
                {
                    // Also catches the limit exception thrown just above, so that message arrives
                    // wrapped with this prefix.
                    throw new Exception(String.Format("Invalid Unit Multiplier Formala. Error: {0}", ex.Message));
                }
            }
        }
    }
}
