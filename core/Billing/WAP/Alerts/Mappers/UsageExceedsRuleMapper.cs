/*
 * Converts usage alert rules in both directions between the tenant-facing notification shapes and
 * AlertRuleDef, the rule definition used by the alert system. MapToAlertRule reads the threshold
 * from RuleParams["Value"] and wraps it in a single TotalCost greater-than condition with fixed
 * delivery and recipient flags. MapToNotificationRule reads only the first condition back into
 * RuleParams under the same "Value" key. Because of this, an output can be fed back into
 * MapToAlertRule.
 */
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Alerts;
using System.Collections.Generic;
using System.Linq;

namespace SelbeLix.Billing.WAP.Alerts.Mappers
{
    public class UsageExceedsRuleMapper
    {
        public static AlertRuleDef MapToAlertRule(NotificationRuleIn input)
        {
            // The flags are combined, so each alert is both emailed and added to the notification
            // center.
            NotificationDeliveryMethod deliveryMethod =
                NotificationDeliveryMethod.Email | NotificationDeliveryMethod.AddToNotificationCenter;

            Dictionary<string, string> ruleParams = input.RuleParams;

            NumericComparisonCondition thresholdCondition = new NumericComparisonCondition()
            {
                ConditionName = "Value",
                Operator = NumericComparisonOperator.GreaterThan,
                ResourceName = "TotalCost",
                CompareToValue = decimal.Parse(ruleParams["Value"]),
                Condition = LogicalOperator.And
            };

            // CurrentMonth is supplied as the fallback value to the parse of the incoming
            // applicability text.
            AlertApplicability applicability = input.Applicability.TryParseEnum<AlertApplicability>(AlertApplicability.CurrentMonth);

            // Every rule produced here is marked as created by the tenant, with the account admin
            // and all co-admins always included as recipients.
            AlertRuleDef alert = new AlertRuleDef()
            {
                Id = input.Id,
                DisplayName = input.DisplayName,
                Applicability = applicability,
                UserId = input.UserId,
                SubscriptionID = input.SubscriptionId,
                RuleProviderId = "UsageExceedsValue",
                DeliveryMethod = deliveryMethod,
                IsEnabled = input.IsEnabled,
                NotificationEmails = input.NotificationEmails,
                IsSendAlertToAccountAdmin = true,
                IsSendAlertToAllCoAdmins = true,
                IsCreatedByAdmin = false,
                CreatedByUser = "Tenant"
            };

            // The collection holds exactly one condition, and MapToNotificationRule relies on this
            // because it reads only the first one back.
            alert.Conditions = new ConditionCollection{thresholdCondition};

            return alert;
        }

        public static NotificationRuleOut MapToNotificationRule(IAlertRuleData input)
        {
            // First throws if there are no conditions, and the cast throws InvalidCastException if
            // the first condition is not numeric. Any further conditions are ignored.
            NumericComparisonCondition thresholdCondition = ((NumericComparisonCondition)input.Conditions.First());
            Dictionary<string, string> ruleParams = new Dictionary<string, string> { { "Value", thresholdCondition.CompareToValueString } };

            NotificationRuleOut alert = new NotificationRuleOut
            {
                Id = input.Id,
                DisplayName = input.DisplayName,
                Applicability = input.Applicability.ToString(),
                UserId = input.UserId,
                SubscriptionId = input.SubscriptionID,
                RuleProviderId = input.RuleProviderId,
                NotificationEmails = input.NotificationEmails,
                RuleParams = ruleParams,
                NextCheck = input.NextCheck,
                LastTriggerAt = input.LastTriggerAt,
                IsEnabled = input.IsEnabled,
                IsSendAlertToAccountAdmin = input.IsSendAlertToAccountAdmin,
                IsSendAlertToAllCoAdmins = input.IsSendAlertToAllCoAdmins,
                IsCreatedByAdmin = input.IsCreatedByAdmin,
                CreatedByUser = input.CreatedByUser
            };

            return alert;
        }

    }
}
