/*
 * Defines the contract for evaluating one alert rule against the notification settings, with
 * billing repository access, and returning an AlertRuleProviderResult.
 */
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Alerts;
using SelbeLix.WAP.Billing.Common.Settings;

namespace SelbeLix.Billing.WAP.Alerts.RuleProviders
{
    public interface IAlertRuleProvider
    {
        AlertRuleProviderResult Process(IAlertRuleData alertRule,
                                                         NotificationsSettings settings,
                                                         ISelbeLixBillingRepository db);
    }
}
