/*
 * Portal model of one notification event. It records the user and subscription it concerns, when
 * it happened, its title, description, email and SMS texts, level, trigger, and whether it was
 * dismissed. The string forms of the timestamp and the level are computed on each read for
 * display.
 */
using SelbeLix.WAP.Billing.Common.Alerts;
using Microsoft.Portal.TypeMetadata;
using System;

namespace SelbeLix.AzureStack.Billing.Extension.DataModels
{
    [TypeMetadataModel(typeof(NotificationEventModel),
    "BillingExtension.DataModels")]
    public sealed class NotificationEventModel
    {
        public long Id { get; set; }
        public string UserId { get; set; }
        public string SubscriptionID { get; set; }
        public DateTime Timestamp { get; set; }
        public string TimestampString
        {
            get
            {
                // Fixed 24-hour pattern with no time zone suffix, so the DateTimeKind of Timestamp
                // is not visible in the text.
                return Timestamp.ToString("yyyy-MM-dd HH:mm:ss");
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
                // Enum name of Level, recomputed on each read.
                return this.Level.ToString();
            }
        }
        public string ReferenceId { get; set; }
        public NotificationTrigger Trigger { get; set; }
        public string TriggeredBy { get; set; }
        public bool IsDismissed { get; set; }
    }
}
