/*
 * Converts a low credit balance rule between NotificationRuleIn and AlertRuleDef, keeping two
 * limits as conditions on the CreditBalance resource whose names, resource and provider id come
 * from LowCreditValueAlertRuleProvider constants. MapToAlertRule parses both limits from
 * RuleParams keyed by the condition names, and MapToNotificationRule writes them back under the
 * same keys, so the param names survive a round trip. That provider's Process throws for any rule
 * without exactly two conditions or with an applicability other than AllSubscriptions, so both
 * conditions are always built.
 */
using System.Collections.Generic;
using System.Linq;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Alerts;
using SelbeLix.Billing.WAP.Alerts.RuleProviders;

namespace SelbeLix.Billing.WAP.Alerts.Mappers
{
    public class LowCreditValueRuleMapper
    {
        public static AlertRuleDef MapToAlertRule(NotificationRuleIn input)
        {
            NotificationDeliveryMethod deliveryMethod = NotificationDeliveryMethod.Email;

            var ruleParams = input.RuleParams;

            // Each limit becomes its own condition: this one matches when the balance is below its
            // value, the second when the balance is above its value.
            NumericComparisonCondition creditBalanceCondition = new NumericComparisonCondition()
            {
                ConditionName = LowCreditValueAlertRuleProvider.Condition_LessThan,
                Operator = NumericComparisonOperator.LessThan,
                ResourceName = LowCreditValueAlertRuleProvider.Resource_CreditBalance,
                CompareToValue = decimal.Parse(ruleParams[LowCreditValueAlertRuleProvider.Condition_LessThan]),
                Condition = LogicalOperator.Always
            };

            NumericComparisonCondition creditBalanceCondition2 = new NumericComparisonCondition()
            {
                ConditionName = LowCreditValueAlertRuleProvider.Condition_GreaterThan,
                Operator = NumericComparisonOperator.GreaterThan,
                ResourceName = LowCreditValueAlertRuleProvider.Resource_CreditBalance,
                CompareToValue = decimal.Parse(ruleParams[LowCreditValueAlertRuleProvider.Condition_GreaterThan]),
                Condition = LogicalOperator.Always
            };

            // AllSubscriptions is the fallback here, and it is the only applicability the
            // provider's Process accepts.
            AlertApplicability applicability = input.Applicability.TryParseEnum(AlertApplicability.AllSubscriptions);

            // These defaults describe the rule for all users: admin-created as "System" and sent
            // to the account admin and every co-admin; a per-user rule overrides the flags below.
            AlertRuleDef alertRuleOut = new AlertRuleDef()
            {
                Id = input.Id,
                DisplayName = input.DisplayName,
                Applicability = applicability,
                UserId = input.UserId,
                SubscriptionID = input.SubscriptionId,
                RuleProviderId = LowCreditValueAlertRuleProvider.RuleProviderId,
                DeliveryMethod = deliveryMethod,
                IsEnabled = input.IsEnabled,
                NotificationEmails = input.NotificationEmails,
                IsSendAlertToAccountAdmin = true,
                IsSendAlertToAllCoAdmins = true,
                IsCreatedByAdmin = true,
                CreatedByUser = "System",
            };

            if (input.UserId != null)
            {
                //  The rule is for an individual user (as opposed to the default rule for all users)
                //  So, don't send the notification to the other co-admins or the account admin.
                alertRuleOut.IsSendAlertToAccountAdmin = false;
                alertRuleOut.IsSendAlertToAllCoAdmins = false;
                // CreatedByUser stays "System" even for a per-user rule; only the three flags
                // change.
                alertRuleOut.IsCreatedByAdmin = false;
            }

            // The list order doesn't matter to MapToNotificationRule, which finds each condition
            // by its name.
            alertRuleOut.Conditions = new ConditionCollection() { creditBalanceCondition, creditBalanceCondition2 };

            return alertRuleOut;
        }

        public static NotificationRuleOut MapToNotificationRule(IAlertRuleData input)
        {
            // First throws when either condition name is absent, and the cast throws when the
            // match is not a NumericComparisonCondition.
            var creditBalanceLessThanCondition = (NumericComparisonCondition)input.Conditions.First(x => x.ConditionName == LowCreditValueAlertRuleProvider.Condition_LessThan);
            var creditBalanceGreaterThanCondition = (NumericComparisonCondition)input.Conditions.First(x => x.ConditionName == LowCreditValueAlertRuleProvider.Condition_GreaterThan);

            Dictionary<string, string> input_ruleParams = new Dictionary<string, string>()
            {
                { LowCreditValueAlertRuleProvider.Condition_LessThan, creditBalanceLessThanCondition.CompareToValueString},
                { LowCreditValueAlertRuleProvider.Condition_GreaterThan, creditBalanceGreaterThanCondition.CompareToValueString}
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
