namespace SelbeLix.WAP.Billing.Common.Alerts
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// alert rule def
    /// </summary>
    public class AlertRuleDef : IAlertRuleData, IAlertRuleDef
    {
        public long Id { get; set; }

        public AlertApplicability Applicability { get; set; }

        /// <summary>
        /// Set independently of Applicability; this class does not derive one from the other.
        /// </summary>
        public string ApplicabilityString { get; set; }

        public string UserId { get; set; }

        public string SubscriptionID { get; set; }

        public string DisplayName { get; set; }

        public string RuleProviderId { get; set; }

        /// <summary>
        /// NextCheck and LastTriggerAt are not nullable, so they read DateTime.MinValue until
        /// assigned.
        /// </summary>
        public DateTime NextCheck { get; set; }

        public ConditionCollection Conditions { get; set; }

        /// <summary>
        /// Conditions and ConditionsJson are separate settable properties; nothing in this class
        /// keeps them in step.
        /// </summary>
        public string ConditionsJson { get; set; }

        public DateTime LastTriggerAt { get; set; }

        public NotificationDeliveryMethod DeliveryMethod { get; set; }

        public string DeliveryMethodString
        {
            get;
        }


        public string NotificationEmails { get; set; }

        public bool IsEnabled { get; set; }

        public bool IsSendAlertToAccountAdmin { get; set; }

        public bool IsSendAlertToAllCoAdmins { get; set; }

        public bool IsCreatedByAdmin { get; set; }

        public string CreatedByUser { get; set; }
    }

    /// <summary>
    /// condition match result
    /// </summary>
    public class ConditionMatchResult
    {
        /// <summary>
        /// if entire condition was matched
        /// </summary>
        public bool IsMatch { get; set; }

        /// <summary>
        /// matching description
        /// </summary>
        public string MatchDescription { get; set; }
    }

    /// <summary>
    /// base impl of ICmparisonCondition
    /// </summary>
    public abstract class ComparisonConditionBase : IComparisonCondition
    {
        /// <summary>
        /// condition name
        /// </summary>
        public string ConditionName { get; set; }

        /// <summary>
        /// condition clause
        /// </summary>
        public LogicalOperator Condition { get; set; }

        /// <summary>
        /// serialized condition
        /// </summary>
        public string ConditionString
        {
            // Enum name of Condition, readable back through the setter.
            get
            {
                return this.Condition.ToString();
            }

            // Text that does not parse as a LogicalOperator is ignored and leaves Condition
            // unchanged. Parsing is case-sensitive and also accepts numeric strings.
            set
            {
                if (Enum.TryParse(value, out LogicalOperator lop))
                {
                    this.Condition = lop;
                }
            }
        }

        /// <summary>
        /// resource whose value has to be compared
        /// </summary>
        public abstract string ResourceName { get; set; }

        /// <summary>
        /// comparison type
        /// </summary>
        private string _comparisonType;

        /// <summary>
        /// comparison type
        /// </summary>
        public string ComparisonType
        {
            // Falls back to the runtime type name of the concrete subclass and caches it on first
            // read. Assigning null or empty makes the next read fall back again.
            get
            {
                if (string.IsNullOrEmpty(this._comparisonType))
                {
                    this._comparisonType = this.GetType().Name;
                }
                return this._comparisonType;
            }

            set
            {
                this._comparisonType = value;
            }
        }

        /// <summary>
        /// comparison operator
        /// </summary>
        public abstract string OperatorString { get; set; }

        /// <summary>
        /// comparison value
        /// </summary>
        public abstract string CompareToValueString { get; set; }

        /// <summary>
        /// match condition
        /// </summary>
        /// <param name="compareWith"></param>
        /// <returns></returns>
        public abstract ConditionMatchResult MatchCondition(decimal? compareWith);
    }

    /// <summary>
    /// comparison condition collection
    /// </summary>
    public class ConditionCollection : List<ComparisonConditionBase>
    {
        /// <summary>
        /// ctor
        /// </summary>
        public ConditionCollection() : base()
        {
        }
    }
}
