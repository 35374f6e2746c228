/*
 * Declares the alerting and notification contracts. An alert rule has an applicability scope,
 * conditions, a next-check time and a delivery method. A notification event carries a level, a
 * trigger and text for email and SMS, and a queued email record tracks its dispatch status.
 * Several enums hold aliases that share a value with another member.
 */
using SelbeLix.WAP.Billing.Common.Contracts;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace SelbeLix.WAP.Billing.Common.Alerts
{
    #region Enums

    /// <summary>
    /// Values rise from None 0 to Critical 30, so a numeric comparison such as level &gt;= Warning
    /// ranks levels.
    /// </summary>
    public enum NotificationLevel
    {
        None = 0,
        Information = 10,
        Warning = 20,
        Critical = 30,
    }

    public enum NotificationTrigger
    {
        None = 0,
        System = 10,
        Alert = 20,
        /// <summary>
        /// RuleMatch is an alias for Alert; both are 20.
        /// </summary>
        RuleMatch = Alert,
    }

    public enum NumericComparisonOperator
    {
        LessThan = 0,
        LessThanOrEquals = 1,
        Equals = 2,
        GreaterThan = 3,
        GreaterThanOrEquals = 4,
        NotEquals = 5,
        /// <summary>
        /// None has no explicit value, so it takes 6, one past NotEquals.
        /// </summary>
        None,
        /// <summary>
        /// An alias with the same value, 4, as GreaterThanOrEquals.
        /// </summary>
        GreaterThanOrEqual = GreaterThanOrEquals,
    }

    public enum LogicalOperator
    {
        NONE = 0,
        AND = 10,
        OR = 20,
        /// <summary>
        /// NoOp, And and Or repeat NONE, AND and OR with the values 0, 10 and 20; Always is a
        /// separate value, 30.
        /// </summary>
        NoOp = NONE,
        And = AND,
        Or = OR,
        Always = 30,
    }

    public enum NotificationDeliveryMethod
    {
        None = 0,
        WebReportOnly = 10,
        Email = 20,
        EmailOnly = 30,
        AddToNotificationCenter = 1,
        /// <summary>
        /// Both is a bitwise OR: Email 20 is binary 10100 and AddToNotificationCenter is 1, which
        /// gives 21, a value no other member has.
        /// </summary>
        Both = Email | AddToNotificationCenter,
    }

    public enum AlertApplicability
    {
        None = 0,
        Subscription = 100,
        User = 200,
        AllSubscriptions = 300,
        AllUsers = 400,
        AllServices = 500,
        CurrentMonth = 600,
    }

    public enum DispatchStatus
    {
        None = 0,
        New = 10,
        /// <summary>
        /// Pending is an alias for New, both 10, and Queued at 15 sits between New and Dispatched
        /// 20.
        /// </summary>
        Pending = New,
        Queued = 15,
        Dispatched = 20,
        Error = 30,
    }
    #endregion

    /// <summary>
    /// An event carries separate EmailBody and SMSText next to its title and description, and
    /// IsDismissed records whether it was dismissed.
    /// </summary>
    public interface INotificationEvent
    {
        string UserId { get; set; }
        string SubscriptionID { get; set; }
        DateTime Timestamp { get; set; }
        string Title { get; set; }
        string Description { get; set; }

        string EmailBody { get; set; }
        string SMSText { get; set; }
        NotificationLevel Level { get; set; }
        string ReferenceId { get; set; }
        NotificationTrigger Trigger { get; set; }
        string TriggeredBy { get; set; }
        bool IsDismissed { get; set; }
    }

    public interface INotificationEventData : INotificationEvent
    {
        long Id { get; set; }
    }

    /// <summary>
    /// Conditions is a typed ConditionCollection here; the stored form keeps it also as
    /// ConditionsJson.
    /// </summary>
    public interface IAlertRuleDef
    {
        AlertApplicability Applicability { get; set; }

        string UserId { get; set; }
        string SubscriptionID { get; set; }
        string DisplayName { get; set; }
        string RuleProviderId { get; set; }
        DateTime NextCheck { get; set; }

        ConditionCollection Conditions { get; set; }

        DateTime LastTriggerAt { get; set; }


        NotificationDeliveryMethod DeliveryMethod { get; set; }
        string NotificationEmails { get; set; }
        bool IsEnabled { get; set; }

        bool IsSendAlertToAccountAdmin { get; set; }
        bool IsSendAlertToAllCoAdmins { get; set; }
        bool IsCreatedByAdmin { get; set; }
        string CreatedByUser { get; set; }
    }

    /// <summary>
    /// Redeclares every member of IAlertRuleDef, hiding the inherited ones, so one public property
    /// in an implementing class meets both declarations. It adds Id, ConditionsJson and the string
    /// forms ApplicabilityString and DeliveryMethodString.
    /// </summary>
    public interface IAlertRuleData : IAlertRuleDef
    {
        long Id { get; set; }
        AlertApplicability Applicability { get; set; }
        string ApplicabilityString { get; set; }
        string UserId { get; set; }
        string SubscriptionID { get; set; }
        string DisplayName { get; set; }
        string RuleProviderId { get; set; }
        DateTime NextCheck { get; set; }
        string ConditionsJson { get; set; }
        ConditionCollection Conditions { get; set; }
        DateTime LastTriggerAt { get; set; }
        NotificationDeliveryMethod DeliveryMethod { get; set; }
        /// <summary>
        /// It is get-only, unlike ApplicabilityString, so it can only be read through this
        /// interface.
        /// </summary>
        string DeliveryMethodString { get; }
        string NotificationEmails { get; set; }
        bool IsEnabled { get; set; }
        bool IsSendAlertToAccountAdmin { get; set; }
        bool IsSendAlertToAllCoAdmins { get; set; }
        bool IsCreatedByAdmin { get; set; }
        string CreatedByUser { get; set; }
    }

    public interface IComparisonCondition
    {
        /// <summary>
        /// The value to compare is a nullable decimal, so a missing value arrives as null and each
        /// implementation decides how it matches.
        /// </summary>
        ConditionMatchResult MatchCondition(decimal? compareWith);
    }

    #region INotificationQueueInfo
    /// <summary>
    /// DispatchTimestamp and LastUpdatedTimestamp are nullable, unlike CreatedTimestamp, so they
    /// can stay null until a dispatch or update. Attachments is one byte array with a single
    /// AttachmentsFileName.
    /// </summary>
    public interface INotificationQueueInfo
    {
        string From { get; set; }
        string To { get; set; }
        string AdditionalTos { get; set; }
        string CC { get; set; }
        string BCC { get; set; }
        string ReplyTo { get; set; }
        string Subject { get; set; }
        string EmailBody { get; set; }
        string ContentType { get; set; }
        string DispatchErrorMessage { get; set; }
        byte[] Attachments { get; set; }
        string AttachmentsFileName { get; set; }
        DispatchStatus Status { get; set; }
        DateTime CreatedTimestamp { get; set; }
        DateTime? DispatchTimestamp { get; set; }
        DateTime? LastUpdatedTimestamp { get; set; }
    }

    /// <summary>
    /// Adds a long Id to the queued email fields.
    /// </summary>
    public interface IEmailDispatchQueueData : INotificationQueueInfo
    {
        long Id { get; set; }
    }
    #endregion

}
