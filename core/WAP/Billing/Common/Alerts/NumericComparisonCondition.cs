/*
 * Decides whether one measured value meets a numeric threshold and returns the outcome with a
 * readable description. The string properties let the operator and threshold be stored and
 * restored as text, and parse into the typed Operator and CompareToValue that MatchCondition
 * evaluates.
 */
namespace SelbeLix.WAP.Billing.Common.Alerts
{
    using System;
    using System.Globalization;

    /// <summary>
    /// Compares a measured resource value (ResourceName) with CompareToValue. A missing
    /// measurement never matches.
    /// </summary>
    public class NumericComparisonCondition : ComparisonConditionBase
    {
        public override string ResourceName { get; set; }

        public NumericComparisonOperator Operator { get; set; }

        public decimal CompareToValue { get; set; }

        public override string OperatorString
        {
            get { return Operator.ToString(); }
            set
            {
                // Text that does not parse as an operator name leaves Operator unchanged instead
                // of throwing.
                if (Enum.TryParse(value, out NumericComparisonOperator op))
                {
                    Operator = op;
                }
            }
        }

        public override string CompareToValueString
        {
            get { return CompareToValue.ToString(CultureInfo.InvariantCulture); }
            set
            {
                // Parsing uses the invariant culture, so stored text round-trips with the getter.
                // NumberStyles.Number accepts a sign and thousands separators, so "1,250.5"
                // becomes 1250.5. Text that does not parse keeps the previous value.
                if (decimal.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal d))
                {
                    CompareToValue = d;
                }
            }
        }

        public override ConditionMatchResult MatchCondition(decimal? compareWith)
        {
            bool isMatch = false;
            if (compareWith.HasValue)
            {
                decimal v = compareWith.Value;
                switch (Operator)
                {
                    case NumericComparisonOperator.LessThan: isMatch = v < CompareToValue; break;
                    case NumericComparisonOperator.LessThanOrEquals: isMatch = v <= CompareToValue; break;
                    case NumericComparisonOperator.Equals: isMatch = v == CompareToValue; break;
                    case NumericComparisonOperator.GreaterThan: isMatch = v > CompareToValue; break;
                    case NumericComparisonOperator.GreaterThanOrEquals: isMatch = v >= CompareToValue; break;
                    case NumericComparisonOperator.NotEquals: isMatch = v != CompareToValue; break;
                }
            }
            // For resource "CPU", value 85, GreaterThan and threshold 80, the description reads
            // "CPU (85) GreaterThan 80". A null value prints "none" and isMatch stays false.
            return new ConditionMatchResult
            {
                IsMatch = isMatch,
                MatchDescription = string.Format(CultureInfo.InvariantCulture, "{0} ({1}) {2} {3}", ResourceName,
                    compareWith.HasValue ? compareWith.Value.ToString(CultureInfo.InvariantCulture) : "none", Operator, CompareToValue)
            };
        }
    }
}
