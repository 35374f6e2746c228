/*
 * Builds the subject, template file name and heading for four kinds of billing notification mail:
 * invoice due today, invoice due date approaching, subscriptions suspended and subscriptions
 * reactivated. Each factory method returns a new MailContent that carries the given subscription
 * id unchanged. Only the two invoice messages put a company name into the subject. Nothing here
 * loads a template or sends mail; callers get back plain data.
 */
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Agent;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.Contracts.Repository;
using SelbeLix.WAP.Billing.UsageAggregator.Settings;

namespace SelbeLix.WAP.Billing.UsageAggregator.Processors
{
    internal class InvoiceNotifierHelper
    {
        /// <summary>
        /// Plain data holder returned by every factory method below; TemplateName is always one of
        /// the four file-name fields, never a path.
        /// </summary>
        internal class MailContent
        {
            public string Subject { get; set; }
            public string TemplateName { get; set; }
            public string MailTitle { get; set; }
            public string SubscriptionId { get; set; }
        }
        /// <summary>
        /// These are readonly statics rather than constants, so they are read at run time; each
        /// holds only a bare file name with no directory.
        /// </summary>
        public static readonly string SuspendedEmailTemplateFileName = "SubscriptionSuspendedNotificationTemplate.html";
        public static readonly string ActivatedEmailTemplateFileName = "SubscriptionActivatedNotificationTemplate.html";
        public static readonly string InvoiceNotificationTemplateFileName = "InvoiceNotificationTemplate.html";
        public static readonly string InvoiceDueDateTemplateFileName = "InvoiceDueDateNotificationTemplate.html";

        public static MailContent GetDueDateMailContent(string subscriptionId, string companyName)
        {
            // The company name is inserted as is, so a null or empty companyName gives a subject
            // with a leading space, " Invoice Reminder - Invoice Due Today".
            var subject = $"{companyName} Invoice Reminder - Invoice Due Today";
            return new MailContent
            {
                Subject = subject,
                TemplateName = InvoiceDueDateTemplateFileName,
                MailTitle = "Invoice Due Today",
                SubscriptionId = subscriptionId
            };
        }

        public static MailContent GetNotificationMailContent(string subscriptionId, string companyName)
        {
            var subject = $"{companyName} Invoice Reminder - Invoice Due Date Approaching";

            return new MailContent
            {
                Subject = subject,
                TemplateName = InvoiceNotificationTemplateFileName,
                MailTitle = "Invoice Due Date Approaching",
                SubscriptionId = subscriptionId
            };
        }

        /// <summary>
        /// The suspended and reactivated messages take no company name, so their subjects and
        /// titles are fixed text for every subscription.
        /// </summary>
        public static MailContent GetSuspendedSubscriptionMailContent(string subscriptionId)
        {
            return new MailContent
            {
                Subject = "Invoice Reminder - Subscription(s) Suspended",
                TemplateName = SuspendedEmailTemplateFileName,
                MailTitle = "Subscription(s) Suspended",
                SubscriptionId = subscriptionId
            };
        }

        public static MailContent GetReactivatedSubscriptionMailContent(string subscriptionId)
        {
            return new MailContent
            {
                Subject = "Invoice Reminder - Subscription(s) Reactivated",
                TemplateName = ActivatedEmailTemplateFileName,
                MailTitle = "Subscription(s) Reactivated",
                SubscriptionId = subscriptionId
            };
        }
    }
}
