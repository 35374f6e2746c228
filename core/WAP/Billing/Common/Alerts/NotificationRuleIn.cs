/*
 * Carries a notification rule as supplied by a caller, with applicability as plain text and rule
 * parameters as a name-to-value dictionary of strings. It also holds the recipient emails, the
 * enabled state and flags for alerting the account admin and co-admins.
 */
namespace SelbeLix.WAP.Billing.Common.Alerts
{
    using System.Collections.Generic;

    public class NotificationRuleIn
    {
        public long Id { get; set; }

        public string DisplayName { get; set; }

        public string Applicability { get; set; }

        public string UserId { get; set; }

        public string SubscriptionId { get; set; }

        public string RuleProviderId { get; set; }

        public string NotificationEmails { get; set; }

        public bool IsEnabled { get; set; }

        public Dictionary<string, string> RuleParams { get; set; }

        public bool IsSendAlertToAccountAdmin { get; set; }

        public bool IsSendAlertToAllCoAdmins { get; set; }

        public bool IsCreatedByAdmin { get; set; }

        public string CreatedByUser { get; set; }
    }
}
