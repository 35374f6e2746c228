/*
 * Helpers shared by alert rule providers. EvaluateRuleCondition runs AlertConditionEvaluator and
 * rewraps its errors with the rule Id. CreateNotificationEvent fills an email template and builds
 * a NotificationEvent aimed at a user or a subscription. AddNotificationsToRespectiveQueues turns
 * a stored notification into a pending email item for rules delivered by email.
 */
using SelbeLix.WAP.VConnect.Api.Service;
using System;
using System.Collections.Generic;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Alerts;
using SelbeLix.WAP.Billing.Common.Contracts;
using System.Collections.Specialized;

namespace SelbeLix.Billing.WAP.Alerts.RuleProviders
{
    class AlertRuleProviderHelper
    {
        public static ConditionMatchResult EvaluateRuleCondition(IAlertRuleData alertRule,
            IDictionary<string, object> values, string logPrefix)
        {
            try
            {
                return new AlertConditionEvaluator().EvaluateCondition(alertRule, values);
            }
            catch (Exception ex)
            {
                // The prefix and rule Id locate the failing rule; the evaluator's own error, which
                // names the condition type, stays as the inner exception.
                throw new ApplicationException(string.Format(
                    "{0} - Exception when processing Alert Definition with Id {1}. See inner exception for details.",
                    logPrefix, alertRule.Id), ex);
            }
        }

        public static NotificationEvent CreateNotificationEvent(IAlertRuleData alertRule, 
            string userId, string subscriptionId, string logPrefix,
            string emailTemplateFileName, string description, ISelbeLixBillingRepository db)
        {
            // One timestamp is taken so the email body and the event carry the same time; the body
            // shows it through ToString in the current culture.
            var timestamp = DateTime.UtcNow;
            var emailBodyTemplateDictionary = new ListDictionary();

            var emailBody = string.Empty;
            var fullName = string.Empty;
            var strippedDescription = description;

            //--------------- prepare mail body ------------------
            emailBodyTemplateDictionary.Add("<%MailTitle%>", "Alert " + alertRule.DisplayName);
            // The body gets the description exactly as passed in; the extra user or subscription
            // line goes only into strippedDescription, which feeds Description and SMSText.
            emailBodyTemplateDictionary.Add("<%Description%>", description);
            emailBodyTemplateDictionary.Add("<%AlertRuleId%>", alertRule.Id.ToString());
            emailBodyTemplateDictionary.Add("<%Timestamp%>", timestamp.ToString());

            // A user id wins over a subscription id; with neither, fullName stays empty and the
            // description is unchanged.
            if (!string.IsNullOrEmpty(userId))
            {
                fullName = userId;
                strippedDescription += string.Format("\nUser Id: {0}", userId);
            }
            else
                if (!string.IsNullOrEmpty(subscriptionId))
                {
                    fullName = subscriptionId;

                    var subscription = db.GetSubscriptionById(subscriptionId);
                    if (subscription != null)
                    {
                        // Example: a subscription named "Dev" with id "s1" gives "Dev (s1)"; if
                        // the lookup returns null, fullName stays "s1".
                        fullName = string.Format("{0} ({1})", subscription.SubscriptionName, subscriptionId);
                    }
                    strippedDescription += string.Format("\nSubscription : {0}", fullName);
                }

            emailBodyTemplateDictionary.Add("<%SubscriptionFullName%>", fullName);

            emailBody = MailBodyGenerator
                .GetMailBody(emailTemplateFileName, emailBodyTemplateDictionary);

            return new NotificationEvent
            {
                UserId = userId,
                SubscriptionID = subscriptionId,
                Title = alertRule.DisplayName,
                Description = strippedDescription,
                EmailBody = emailBody,
                SMSText = strippedDescription,
                Timestamp = timestamp,
                Level = NotificationLevel.Information,
                ReferenceId = alertRule.Id.ToString(),
                Trigger = NotificationTrigger.RuleMatch,
                TriggeredBy = logPrefix,
                IsDismissed = false
            };
        }

        /// <summary>
        /// Only the Email and Both delivery methods queue anything; for any other method this call
        /// does nothing.
        /// </summary>
        public static void AddNotificationsToRespectiveQueues(INotificationEventData notification,
            IAlertRuleData alertDef, string smtpUser, ISelbeLixBillingRepository db)
        {
            // add to email queue, if any
            if (alertDef.DeliveryMethod == NotificationDeliveryMethod.Email ||
                alertDef.DeliveryMethod == NotificationDeliveryMethod.Both)
            {
                // The notification must be an INotificationEvent at run time, or this cast throws
                // InvalidCastException.
                var noti = (INotificationEvent)notification;
                string emailTo;
                if (!string.IsNullOrEmpty(noti.UserId))
                {
                    emailTo = noti.UserId;
                }
                else
                {
                    // With no user id, the email goes to the subscription's admin, looked up by
                    // the notification's subscription id.
                    emailTo = db.GetSubscriptionById(noti.SubscriptionID).AdminId;
                }

                // The SMTP user is both sender and BCC, the rule's extra addresses go in
                // AdditionalTos, and the item starts with Pending status.
                db.AddItemToEmailDispatchQueue(new EmailDispatchQueueItem
                {
                    From = smtpUser,
                    To = emailTo,
                    AdditionalTos = alertDef.NotificationEmails,
                    BCC = smtpUser,
                    EmailBody = noti.EmailBody,
                    Subject = noti.Title,
                    ContentType = "text/html",
                    Status = DispatchStatus.Pending,
                    CreatedTimestamp = DateTime.UtcNow
                });
            }
        }
    }
}
