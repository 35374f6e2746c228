/*
 * Extends the incoming rule shape with NextCheck and LastTriggerAt, and derives a readable status.
 */
namespace SelbeLix.WAP.Billing.Common.Alerts
{
    using System;

    public class NotificationRuleOut : NotificationRuleIn
    {
        public DateTime NextCheck { get; set; }

        public DateTime LastTriggerAt { get; set; }

        public string Status
        {
            get
            {
                // Status has no setter and is computed on each read, so changing IsEnabled changes
                // it at once.
                if (this.IsEnabled)
                {
                    return "Enabled";
                }
                else
                {
                    return "Disabled";
                }
            }
        }
    }
}
