/*
 * Holds one notification event for a user and subscription, with its title, email and SMS texts,
 * level and trigger. Two read-only properties render the timestamp and the level as strings for
 * display.
 */
namespace SelbeLix.WAP.Billing.Common.Alerts
{
    using System;

    /// <summary>
    /// notification event impl
    /// </summary>
    public class NotificationEvent : INotificationEventData, INotificationEvent
    {
        public long Id { get; set; }
        public string UserId { get; set; }
        public string SubscriptionID { get; set; }
        public DateTime Timestamp { get; set; }

        public string TimestampString
        {
            get
            {
                // Fixed 24-hour layout with no time zone or milliseconds, so five past two in the
                // afternoon renders as 14:05:00 after the date part.
                return this.Timestamp.ToString("yyyy-MM-dd HH:mm:ss");
            }
        }

        public string Title { get; set; }

        public string Description { get; set; }

        public string EmailBody { get; set; }

        public string SMSText { get; set; }

        public NotificationLevel Level { get; set; }

        public string LevelString
        {
            get
            {
                return this.Level.ToString();
            }
        }

        public string ReferenceId { get; set; }

        public NotificationTrigger Trigger { get; set; }

        public string TriggeredBy { get; set; }

        public bool IsDismissed { get; set; }
    }
}
