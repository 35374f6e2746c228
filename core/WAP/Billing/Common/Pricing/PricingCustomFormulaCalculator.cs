/*
 * Turns a whitespace-separated pricing formula into a JScript expression and evaluates it against
 * a usage record's resource values. ParseExpression rewrites each metered-resource name into a
 * resources.GetValue call. Formulas with no names are flagged as constant and evaluated once.
 * ComputeCustomFormula and EvaluateCondition later run the parsed expression through
 * JScript10Evaluator, with a ResourcesObject wrapping the record's Resources dictionary, to get a
 * number or a boolean. Errors are rewrapped with the pricing identifiers in the message.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using SelbeLix.Billing.Contracts;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.Utils;
using System.Globalization;

namespace SelbeLix.WAP.Billing.Common.Pricing
{
    public class PricingCustomFormulaCalculator
    {
        /// <summary>
        /// With the default pattern a name needs at least three characters, starting and ending
        /// with a letter or digit, with dashes allowed inside. Names such as "ab" or "x" therefore
        /// never count as variables.
        /// </summary>
        public static readonly string MeteredResourceNameRegexDefaultPattern = @"^([\p{L}\p{N}][\p{L}\p{N}\-]+[\p{L}\p{N}])$";
        public static readonly Regex MeteredResourceNameRegex;

        static PricingCustomFormulaCalculator()
        {
            // The regular expression below will match alphanumeric strings that start and end with alphanumeric characters.
            // This will allow to identify white-listed variable names in the formula such as : test-1, distrolimb, test123, test, TEST
            // The original Metered Resource Names are using unicode characters therefore we need a more acurate regex to match the definitions.
            var regexPattern = ConfigurationManager.AppSettings["CustomFormula.MeteredResourceNameRegex"];
            var pricingCustomFormulaCalculatorDefaultPattern = MeteredResourceNameRegexDefaultPattern;
            // A blank or missing CustomFormula.MeteredResourceNameRegex setting keeps the default.
            // A non-blank value replaces it for the whole process; the setting is read only once,
            // here.
            if (!string.IsNullOrWhiteSpace(regexPattern))
                pricingCustomFormulaCalculatorDefaultPattern = regexPattern;

            MeteredResourceNameRegex = new Regex(pricingCustomFormulaCalculatorDefaultPattern);
        }

        /// <summary>
        /// Example: "resources.GetValue('cpu-hours') * 2", with Resources holding cpu-hours =
        /// "3,5", gives 3.5 * 2 = 7. The pricing argument is used only in the error message.
        /// </summary>
        public static double ComputeCustomFormula(CustomFormulaParsed parsedFormula, IMeteredResourcePricingData pricing, IUsageRecord record)
        {
            try
            {
                return ComputeCustomFormulaInternal(parsedFormula, record.Resources);
            }
            catch (Exception ex)
            {
                var exceptionStringBuilder = new StringBuilder();
                exceptionStringBuilder.AppendLine("CustomFormulaCalculator - Exception when evaluating the Custom Formula for Metered Resource");
                // Pricing may be null here, and the parsed-formula details are added only when it
                // is not.
                if (pricing != null)
                {
                    exceptionStringBuilder.AppendLine($"MRP Name: {pricing.MeteredResourceName}");
                    exceptionStringBuilder.AppendLine($"MRP Id: {pricing.Id}");
                    exceptionStringBuilder.AppendLine($"Pricing Profile Id: {pricing.PricingProfileId}");
                    exceptionStringBuilder.AppendLine($"Parsed Expression: {parsedFormula.ParsedExpression}");
                    exceptionStringBuilder.AppendLine($"Is Constant Expression: {parsedFormula.IsConstantExpression}");
                }
                else
                {
                    exceptionStringBuilder.AppendLine($"Pricing is null");
                }
                exceptionStringBuilder.AppendLine($"Stack Trace:{ex}");


                throw new DataProcessingException($"{exceptionStringBuilder}", ex);
            }
        }

        private static double ComputeCustomFormulaInternal(CustomFormulaParsed parsedFormula, IDictionary<string, string> resourcesDict)
        {
            var resourcesObject = new ResourcesObject(resourcesDict);
            return JScript10Evaluator.EvalToDouble(parsedFormula.ParsedExpression, resourcesObject);
        }

        /// <summary>
        /// Works like ComputeCustomFormula, except the result must parse through bool.Parse or the
        /// call throws.
        /// </summary>
        public static bool EvaluateCondition(CustomFormulaParsed parsedFormula, IMeteredResourcePricingData pricing, IUsageRecord record)
        {
            try
            {
                var resourcesObject = new ResourcesObject(record.Resources);
                return JScript10Evaluator.EvalToBoolean(parsedFormula.ParsedExpression, resourcesObject);
            }
            catch (Exception ex)
            {
                throw new DataProcessingException($"CustomFormulaCalculator - Exception when evaluating the Conditions for Metered Resource '{pricing.MeteredResourceName}'.\nMRP Id: {pricing.Id} Pricing Profile Id: {pricing.PricingProfileId}.\nError: {ex.Message}", ex);
            }
        }

        public CustomFormulaParsed ParseExpression(string formula, IMeteredResourcePricingData pricing, bool isForValidation = false)
        {
            try
            {
                var isConstantExpression = true;
                var result = new CustomFormulaParsed();

                if (string.IsNullOrWhiteSpace(formula))
                {
                    throw new DataProcessingException($"CustomFormula is not set.");
                }

                // Mac, WIndows, Linux
                formula = formula.Replace('\n', ' ');
                formula = formula.Replace('\r', ' ');
                formula = formula.Replace('\t', ' ');

                // Parse tokens separating it by whitespaces.
                var tokens = formula.Split(' ').ToList();
                // Variables are recognised only as whole tokens. An unspaced "cpu-hours*2" does
                // not fit the name pattern and is copied unchanged.
                foreach (var tok in tokens)
                {
                    var trimmedToken = tok.Trim();

                    if (string.IsNullOrEmpty(trimmedToken))
                        continue;

                    // Numbers are tested first, using the current culture, so "100" stays a
                    // literal even though it also fits the name pattern.
                    if (double.TryParse(trimmedToken, NumberStyles.Float, CultureInfo.CurrentCulture, out _))
                    {
                        result.Tokens.Add(trimmedToken);
                        continue;
                    }

                    // Any other token fitting the pattern becomes a lookup, including JScript
                    // words such as true. Missing names later read as 0 through ResourcesObject.
                    if (MeteredResourceNameRegex.IsMatch(trimmedToken))
                    {
                        // There is at least one variable in the formula - it should hit the database to get the usage.
                        isConstantExpression = false;
                        result.Variables.Add(trimmedToken);

                        // Use res.GetValue as substitution to support resource names with dashes. Without substitution, the dash in the resource them would trigger a parse error.
                        result.Tokens.Add($"resources.GetValue('{trimmedToken}')");
                        continue;
                    }

                    // Operators, parentheses and any other token are copied verbatim.
                    result.Tokens.Add(trimmedToken);
                }

                // Example: "cpu-hours * 2" becomes "resources.GetValue('cpu-hours') * 2", with
                // Variables holding cpu-hours.
                result.ParsedExpression = string.Join(" ", result.Tokens);
                result.IsConstantExpression = isConstantExpression;

                if (isConstantExpression)
                {
                    // A formula with no variables, such as "10 * 2", is evaluated now and Value
                    // becomes 20.
                    result.Value = EvaluateConstantExpressionValue(result);
                }

                Log.WriteDebug(GetType().Name, $"Parsed Expression: Formula: {formula}\nParsed: {result.ParsedExpression}");

                return result;
            }
            catch (Exception ex)
            {
                // Validation callers get a plain Exception with only the message and no inner
                // exception. Other callers get a DataProcessingException that names the pricing
                // record.
                if (isForValidation)
                {
                    throw new Exception(ex.Message);
                }
                throw new DataProcessingException($"CustomFormulaCalculator - Exception when calculating Custom Formula for Metered Resource '{pricing.MeteredResourceName}'. Id: {pricing.Id} Pricing Profile Id: {pricing.PricingProfileId}.\nError: {ex.Message}", ex);
            }
        }

        private static double EvaluateConstantExpressionValue(CustomFormulaParsed result)
        {
            try
            {
                // An empty dictionary is enough, because a constant expression never calls
                // GetValue.
                return ComputeCustomFormulaInternal(result, new Dictionary<string, string>());
            }
            catch (System.Exception ex)
            {
                throw new Exception("Invalid constant expression", ex);
            }
        }
    }

    /// <summary>
    /// The result of ParseExpression. It holds the rewritten tokens joined into ParsedExpression
    /// and the variable names in order of appearance, with repeats kept. Value is meaningful only
    /// when IsConstantExpression is true.
    /// </summary>
    public class CustomFormulaParsed
    {
        public double Value { get; set; }
        public List<object> Tokens { get; set; }
        public List<string> Variables { get; set; }
        public string ParsedExpression { get; set; }
        public bool IsConstantExpression { get; set; }
        public string ErrorMessage { get; set; }

        public CustomFormulaParsed()
        {
            Tokens = new List<object>();
            Variables = new List<string>();
        }
    }
}
