/*
 * Runs one pass of alert checking: it opens a billing repository, fetches the alert definitions
 * that are due, and hands each one to a rule provider chosen by its provider id string. After a
 * provider evaluates a definition, that definition's next check time and last trigger time are
 * updated and saved at once, so each rule's progress is stored on its own. An unrecognized
 * provider id throws out of the loop, and the later definitions in that pass are not processed.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Agent;
using SelbeLix.WAP.Billing.Common.Alerts;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.Billing.WAP.Alerts.RuleProviders;
using SelbeLix.WAP.Billing.Common.Settings;
using SelbeLix.WAP.Billing.UsageAggregator.Processors;
using SelbeLix.WAP.Billing.UsageAggregator.Settings;

#pragma warning disable 4014

namespace SelbeLix.WAP.Billing.UsageAggregator.Alerts
{
    class AlertRulesProcessor : BillingJobProcessorBase
    {
        private readonly NotificationsSettings _notificationsSettings;

        public AlertRulesProcessor(JobProcessorBaseSettings settings, NotificationsSettings notificationsSettings, string instanceIdentifier, IStateManager stateManager, IAgentManager agentManager, ISelbeLixBillingRepositoryFactory repoFactory)
            : base(settings, instanceIdentifier, stateManager, agentManager, repoFactory)
        {
            _notificationsSettings = notificationsSettings;
        }

        /// <summary>
        /// This constructor takes the timing values one by one instead of a settings object. It
        /// leaves _notificationsSettings at null, and the providers then receive null.
        /// </summary>
        public AlertRulesProcessor(int batchSize, TimeSpan pollingInterval, TimeSpan errorBackoffInterval, string instanceIdentifier, TimeSpan isMasterExpiration, IStateManager stateManager, ISelbeLixBillingRepositoryFactory repoFactory) : base(batchSize, pollingInterval, errorBackoffInterval, instanceIdentifier, isMasterExpiration, stateManager, repoFactory)
        {
        }

        public static string StateName
            => nameof(AlertRulesProcessor);

        internal override async Task<bool> DoProcessing()
        {
            using (var db = RepoFactory.Create())
            {
                var alertDefs = db.GetAlertDefsToBeChecked();

                foreach (var alertDef in alertDefs)
                {
                    ProcessAlertRule(alertDef, db);
                }
            }
            // Returns false on every pass that completes, because the work inside is synchronous.
            return await Task.FromResult(false);
        }

        void ProcessAlertRule(IAlertRuleData alertDef, ISelbeLixBillingRepository db)
        {
            IAlertRuleProvider provider = null;

            switch (alertDef.RuleProviderId)
            {
                case "UsageExceedsValue":
                    provider = new UsageExceedsLimitRuleProvider();
                    break;
                case "LowCreditValue":
                    provider = new LowCreditValueAlertRuleProvider();
                    break;
                case "BudgetWarningPercentage":
                    provider = new BudgetWarningRuleProvider();
                    break;
                default:
                    throw new ApplicationException("AlertRulesProcessor - Unknown Rule Provider: " + alertDef.RuleProviderId);
            }

            var result = provider.Process(alertDef, _notificationsSettings, db);
            // When the provider returns no next check, the rule is rechecked one hour later; a
            // rule processed at 10:00 UTC is next checked at 11:00 UTC.
            var next = result.NextCheck ?? DateTime.UtcNow.AddHours(1);
            alertDef.NextCheck = next;
            // This is set after every provider call, whatever the result holds, and it is saved
            // together with NextCheck.
            alertDef.LastTriggerAt = DateTime.UtcNow;
            db.SaveChanges();
        }
    }
}
