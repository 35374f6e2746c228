using System;
using System.Collections.Generic;
using System.Globalization;
using SelbeLix.Billing.Contracts;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.Pricing;
using SelbeLix.WAP.Billing.Common.Utils;

namespace SelbeLix.WAP.Billing.Common
{
    /// <summary>
    /// A parsed unit multiplier formula; a constant formula carries its value.
    /// </summary>
    public class UnitMultiplierFormulaParsed : CustomFormulaParsed
    {
    }

    /// <summary>
    /// Parses and evaluates the unit multiplier formula of a metered resource price. The formula
    /// is tokenized like a custom formula: numbers and operators stay, metered resource names
    /// become lookups in the usage record's resources.
    /// </summary>
    public class UnitMultiplierCalculator
    {
        /// <summary>
        /// An empty formula means a multiplier of 1. The value is computed for a constant formula,
        /// for a given usage record, or with every variable set to 1 when forceSetVariables is set.
        /// </summary>
        public UnitMultiplierFormulaParsed ParseUnitMultiplier(string formula, IMeteredResourcePricingData pricing, IUsageRecord usageRecord, bool forceSetVariables = false)
        {
            var result = new UnitMultiplierFormulaParsed();
            if (string.IsNullOrWhiteSpace(formula))
            {
                formula = "1";
            }

            foreach (var token in formula.Split(new[] { ' ', '\n', '\r', '\t' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (!double.TryParse(token, NumberStyles.Float, CultureInfo.InvariantCulture, out _)
                    && PricingCustomFormulaCalculator.MeteredResourceNameRegex.IsMatch(token))
                {
                    result.Variables.Add(token);
                    result.Tokens.Add($"resources.GetValue('{token}')");
                    continue;
                }
                result.Tokens.Add(token);
            }

            result.ParsedExpression = string.Join(" ", result.Tokens);
            result.IsConstantExpression = result.Variables.Count == 0;

            if (result.IsConstantExpression || usageRecord != null)
            {
                var resources = (usageRecord == null ? null : usageRecord.Resources) ?? new Dictionary<string, string>();
                result.Value = JScript10Evaluator.EvalToDouble(result.ParsedExpression, new ResourcesObject(resources));
            }
            else if (forceSetVariables)
            {
                var resources = new Dictionary<string, string>();
                result.Variables.ForEach(v => resources[v] = "1");
                result.Value = JScript10Evaluator.EvalToDouble(result.ParsedExpression, new ResourcesObject(resources));
            }

            return result;
        }

        /// <summary>
        /// The multiplier for one usage record: a constant formula's value, otherwise the formula
        /// evaluated on the record's resources (missing resources count as 0).
        /// </summary>
        public static double ComputeUnitMultiplier(UnitMultiplierFormulaParsed parsedFormula, IMeteredResourcePricingData pricing, IUsageRecord record)
        {
            if (parsedFormula.IsConstantExpression)
            {
                return parsedFormula.Value;
            }
            var resources = (record == null ? null : record.Resources) ?? new Dictionary<string, string>();
            return JScript10Evaluator.EvalToDouble(parsedFormula.ParsedExpression, new ResourcesObject(resources));
        }
    }
}
