using System;
using System.Collections.Generic;
using SelbeLix.WAP.Billing.Common.Alerts;
using SelbeLix.WAP.Billing.Common.Contracts;

namespace SelbeLix.Billing.WAP.Alerts.RuleProviders
{
    public class AlertRuleProviderResult
    {
        /// <summary>
        /// Budget rules return null here because they queue their notifications directly.
        /// </summary>
        public List<INotificationEventData> Notifications { get; set; }

        // null => no next check
        // value => timestamp for next check
        public DateTime? NextCheck { get; set; }
    }
}
