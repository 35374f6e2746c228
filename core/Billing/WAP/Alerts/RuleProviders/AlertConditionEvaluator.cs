/*
 * Combines an alert rule's conditions into one true/false result and a readable description.
 * EvaluateCondition walks the conditions in order, looks up each condition's resource value by
 * name, lets the condition judge it, and folds the outcome into a running result strictly left to
 * right, with no operator precedence. The operator stored on a condition joins it to the next one,
 * so the last condition's operator is never applied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SelbeLix.WAP.Billing.Common.Alerts;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.Settings;
using SelbeLix.WAP.Billing.Common;

namespace SelbeLix.Billing.WAP.Alerts.RuleProviders
{
    class AlertConditionEvaluator
    {
        public ConditionMatchResult EvaluateCondition(IAlertRuleData alertRule, IDictionary<string, object> values)
        {
            // With no conditions the loop never runs, so the result is false and the description
            // is empty.
            bool result = false;
            var sb = new StringBuilder();
            LogicalOperator nextLogicalOperator = LogicalOperator.NoOp;
            foreach (var condition in alertRule.Conditions)
            {
                try
                {
                    var otherValue = GetCompareWithValue(values, condition);
                    var conditionResult = condition.MatchCondition(otherValue);
                    // Example: conditions A (And), B (Or) and C give ((A && B) || C); the first
                    // step uses NoOp, so the result starts as A's match alone.
                    result = ApplyLogicalOp(result, conditionResult.IsMatch, nextLogicalOperator);
                    sb.Append(GetDescriptionToAppend(nextLogicalOperator, conditionResult.MatchDescription));
                    // Saved so it applies to the following condition, and its name prefixes that
                    // condition's text, giving "descA And descB".
                    nextLogicalOperator = condition.Condition;
                }
                catch (Exception ex)
                {
                    // Any failure, including a bad cast of the value, is rewrapped with the
                    // condition's runtime type name.
                    throw new ApplicationException(string.Format(
                        "Exception when processing condition {0}", condition.GetType().Name), ex);
                }
            }
            return new ConditionMatchResult
            {
                IsMatch = result,
                MatchDescription = sb.ToString().Trim()
            };
        }

        private static decimal? GetCompareWithValue(IDictionary<string, object> values, ComparisonConditionBase condition)
        {
            string key = condition.ResourceName;
            if (!values.ContainsKey(key))
                return null;

            // A missing key yields null for the condition to handle; a present value must be a
            // boxed decimal, because this unboxing cast throws for any other type.
            return (decimal)values[key];
        }

        private bool ApplyLogicalOp(bool existingValue, bool newValue,
            LogicalOperator logicalOperator)
        {
            // and the result with previous value
            if (logicalOperator == LogicalOperator.NoOp)
                return newValue;
            else if (logicalOperator == LogicalOperator.And)
                return existingValue && newValue;
            else if (logicalOperator == LogicalOperator.Or)
                return existingValue || newValue;

            throw new ApplicationException(string.Format("Unknown ConditionalOperator '{0}'", logicalOperator.ToString()));
        }
        private static string GetDescriptionToAppend(LogicalOperator nextLogicalOp, string newDescription)
        {
            if (nextLogicalOp == LogicalOperator.NoOp)
                return newDescription + " ";
            else
                return string.Format("{0} {1} ", nextLogicalOp.ToString(), newDescription);
        }
    }
}
