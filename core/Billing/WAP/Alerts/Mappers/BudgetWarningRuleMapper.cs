/*
 * Converts a budget warning rule between NotificationRuleIn, whose RuleParams carry Budget and
 * BudgetThreshold, and the stored AlertRuleDef, whose three NumericComparisonCondition entries all
 * compare the TotalCost resource. MapToAlertRule builds those conditions from the params, and
 * MapToNotificationRule reads them back by ConditionName, so the three condition names must stay
 * identical in both methods. The reverse mapping also returns a PercentageCost entry, which the
 * forward mapping never reads; it always recomputes that value from Budget and BudgetThreshold.
 */
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Alerts;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using System.Linq;
using Newtonsoft.Json;
using SelbeLix.WAP.Billing.Persistence.Sql;

namespace SelbeLix.Billing.WAP.Alerts.Mappers
{
    public class BudgetWarningRuleMapper
    {
        public static AlertRuleDef MapToAlertRule(NotificationRuleIn input)
        {
            // Email is fixed for every rule built here; nothing in the input chooses the delivery
            // method.
            NotificationDeliveryMethod deliveryMethod = NotificationDeliveryMethod.Email;

            var ruleParams = input.RuleParams;
            var monthlyBudget = ruleParams["Budget"].TryParseDecimal();
            var monthlyBudgetThreshold = ruleParams["BudgetThreshold"].TryParseDecimal();
            // The third compared value is derived from the two params by GetPercentage rather than
            // taken from the input, so a PercentageCost key sent in RuleParams has no effect.
            var pctBudget = monthlyBudget.GetPercentage(monthlyBudgetThreshold);

            // The percentage condition uses strict GreaterThan while Budget and BudgetThreshold
            // use GreaterThanOrEqual, so a TotalCost exactly equal to a compared value matches
            // only the latter two.
            NumericComparisonCondition totalCostAsPctOfBudget = new NumericComparisonCondition()
            {
                ConditionName = "PercentageCost",
                Operator = NumericComparisonOperator.GreaterThan,
                ResourceName = "TotalCost",
                CompareToValue = pctBudget,
                Condition = LogicalOperator.Always
            };
            NumericComparisonCondition budgetMatch = new NumericComparisonCondition()
            {
                ConditionName = "Budget",
                Operator = NumericComparisonOperator.GreaterThanOrEqual,
                ResourceName = "TotalCost",
                CompareToValue = monthlyBudget,
                Condition = LogicalOperator.Always
            };
            NumericComparisonCondition budgetThresholdMatch = new NumericComparisonCondition()
            {
                ConditionName = "BudgetThreshold",
                Operator = NumericComparisonOperator.GreaterThanOrEqual,
                ResourceName = "TotalCost",
                CompareToValue = monthlyBudgetThreshold,
                Condition = LogicalOperator.Always
            };

            // The enum's default value is passed as the fallback for TryParseEnum, unlike the low
            // credit mapper, which passes AllSubscriptions.
            AlertApplicability applicability = input.Applicability.TryParseEnum(default(AlertApplicability));

            // The account admin and co-admin flags are set to true whatever UserId holds, and the
            // rule is always recorded as created by "Tenant" rather than by an admin.
            AlertRuleDef alertRuleOut = new AlertRuleDef()
            {
                Id = input.Id,
                DisplayName = input.DisplayName,
                Applicability = applicability,
                UserId = input.UserId,
                SubscriptionID = input.SubscriptionId,
                RuleProviderId = "BudgetWarningPercentage",
                DeliveryMethod = deliveryMethod,
                IsEnabled = input.IsEnabled,
                NotificationEmails = input.NotificationEmails,
                IsSendAlertToAccountAdmin = true,
                IsSendAlertToAllCoAdmins = true,
                IsCreatedByAdmin = false,
                CreatedByUser = "Tenant",
            };

            alertRuleOut.Conditions = new ConditionCollection() { totalCostAsPctOfBudget, budgetMatch, budgetThresholdMatch };

            return alertRuleOut;
        }

        public static NotificationRuleOut MapToNotificationRule(IAlertRuleData input)
        {
            // First throws when a condition name is absent and the cast throws when a match is not
            // a NumericComparisonCondition, so only rules carrying all three names used in
            // MapToAlertRule can be mapped back.
            var budgetCondition = (NumericComparisonCondition)input.Conditions.First(x => x.ConditionName == "PercentageCost");
            var monthlyBudgetCondition = (NumericComparisonCondition)input.Conditions.First(x => x.ConditionName == "Budget");
            var monthlyBudgetThresholdCondition = (NumericComparisonCondition)input.Conditions.First(x => x.ConditionName == "BudgetThreshold");
            var pctBudget = budgetCondition.CompareToValueString;
            var monthlyBudget = monthlyBudgetCondition.CompareToValueString;
            var monthlyBudgetThreshold = monthlyBudgetThresholdCondition.CompareToValueString;

            // Each value is the stored string form of the compared value, keyed by the names
            // MapToAlertRule reads plus PercentageCost.
            Dictionary<string, string> input_ruleParams = new Dictionary<string, string>()
            {
                {"PercentageCost", pctBudget},
                {"Budget", monthlyBudget},
                {"BudgetThreshold", monthlyBudgetThreshold}
            };

            NotificationRuleOut notificationRuleOut = new NotificationRuleOut
            {
                Id = input.Id,
                DisplayName = input.DisplayName,
                Applicability = input.Applicability.ToString(),
                UserId = input.UserId,
                SubscriptionId = input.SubscriptionID,
                RuleProviderId = input.RuleProviderId,
                NotificationEmails = input.NotificationEmails,
                RuleParams = input_ruleParams,
                NextCheck = input.NextCheck,
                LastTriggerAt = input.LastTriggerAt,
                IsEnabled = input.IsEnabled,
                IsSendAlertToAccountAdmin = input.IsSendAlertToAccountAdmin,
                IsSendAlertToAllCoAdmins = input.IsSendAlertToAllCoAdmins,
                IsCreatedByAdmin = input.IsCreatedByAdmin,
                CreatedByUser = input.CreatedByUser,
            };
            return notificationRuleOut;
        }
    }
}
