using SelbeLix.Billing.Contracts;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.Pricing;

namespace SelbeLix.WAP.Billing.Common
{
    /// <summary>
    /// Unit multiplier of a metered resource price: an arithmetic formula over numbers and
    /// metered-resource names, parsed and evaluated as a custom formula. No formula multiplies by 1.
    /// </summary>
    public class UnitMultiplierCalculator
    {
        /// <summary>
        /// forceSetVariables: parse without a pricing context (a formula being checked); errors
        /// then carry the parser's message only. A formula with variables gets its value from
        /// the usage record when one is given.
        /// </summary>
        public UnitMultiplierFormulaParsed ParseUnitMultiplier(string formula, IMeteredResourcePricingData pricing, IUsageRecord usageRecord, bool forceSetVariables = false)
        {
            var result = new UnitMultiplierFormulaParsed();
            if (string.IsNullOrWhiteSpace(formula))
            {
                result.Value = 1;
                result.ParsedExpression = "1";
                result.IsConstantExpression = true;
                return result;
            }

            var parsed = new PricingCustomFormulaCalculator().ParseExpression(formula, pricing, forceSetVariables);
            result.Value = parsed.Value;
            result.Tokens = parsed.Tokens;
            result.Variables = parsed.Variables;
            result.ParsedExpression = parsed.ParsedExpression;
            result.IsConstantExpression = parsed.IsConstantExpression;
            if (!result.IsConstantExpression && usageRecord != null)
            {
                result.Value = ComputeUnitMultiplier(result, pricing, usageRecord);
            }
            return result;
        }

        public static double ComputeUnitMultiplier(UnitMultiplierFormulaParsed parsedFormula, IMeteredResourcePricingData pricing, IUsageRecord record)
        {
            if (parsedFormula.IsConstantExpression)
            {
                return parsedFormula.Value;
            }
            return PricingCustomFormulaCalculator.ComputeCustomFormula(parsedFormula, pricing, record);
        }
    }

    public class UnitMultiplierFormulaParsed : CustomFormulaParsed
    {
    }
}
