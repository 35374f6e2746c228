/*
 * Base for alert rule providers: Process evaluates one rule and reports the next check time, while
 * ProcessNotifications stores each notification and queues it for delivery.
 */
using System.Collections.Generic;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Alerts;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.Settings;

namespace SelbeLix.Billing.WAP.Alerts.RuleProviders
{
    public abstract class AlertRuleProviderBase : IAlertRuleProvider
    {
        public abstract AlertRuleProviderResult Process(IAlertRuleData alertRule,
            NotificationsSettings settings, ISelbeLixBillingRepository db);

        protected void ProcessNotifications(List<INotificationEventData> notifications,
            IAlertRuleData alertRule, NotificationsSettings notificationSettings, ISelbeLixBillingRepository db)
        {
            // A null list is a no-op; nothing here calls SaveChanges, so saving is left to the
            // caller.
            if (notifications == null)
                return;

            foreach (var noti in notifications)
            {
                var addedNotification = db.AddNotification(noti);
                // The entity returned by AddNotification is queued, not the input object, with the
                // SMTP user as sender.
                AlertRuleProviderHelper.AddNotificationsToRespectiveQueues(addedNotification,
                    alertRule, notificationSettings.SMTPUser, db);
            }
        }
    }
}
