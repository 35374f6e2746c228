namespace SelbeLix.WAP.Billing.Common.Alerts
{
    using System.Collections.Generic;

    public class NotificationRuleDefinitionOut
    {
        public List<AlertApplicability> AllowedApplicabilities { get; set; }

        /// <summary>
        /// all rules,e.g. quota percentage, will have a provider id, like rule.quotausage, rule.systemhealth etc.
        /// </summary>
        public string RuleProviderId { get; set; }

        public string DisplayName { get; set; }

        public List<RuleParameterDefinition> Parameters { get; set; }

        /// <summary>
        /// Both lists start empty so callers can add without null checks. Attributes on a parameter
        /// definition gets no such start and stays null until assigned.
        /// </summary>
        public NotificationRuleDefinitionOut()
        {
            this.AllowedApplicabilities = new List<AlertApplicability>();
            this.Parameters = new List<RuleParameterDefinition>();
        }

        public class RuleParameterDefinition
        {
            /// <summary>
            /// Intended values for ParamType. ParamType itself is a plain string and accepts any
            /// text.
            /// </summary>
            public const string Text = "Text";

            public const string Decimal = "Decimal";

            /// <summary>
            /// param name should be unique within each rule, e.g. Quota Usage Pecentage (qup)
            /// </summary>
            public string ParamName { get; set; }

            /// <summary>
            /// RuleParameterDefinition.Decimal, RuleParameterDefinition.Text
            /// </summary>
            public string ParamType { get; set; }

            /// <summary>
            /// param display name should be unique within each rule, e.g. Quota Usage Pecentage
            /// </summary>
            public string DisplayName { get; set; }

            /// <summary>
            /// html attributes e.g. name, pattern, min, max etc.
            /// </summary>
            public Dictionary<string, string> Attributes { get; set; }
        }
    }
}
