/*
 * Defines a job processor on the shared BillingJobProcessorBase. The constructor hands the
 * settings and services to the base, keeps the core settings and converts the catch-up hours to a
 * double. DoProcessing returns a completed task holding false and touches none of that state.
 */
namespace SelbeLix.WAP.Billing.UsageAggregator.Processors.VAC
{
    using Common;
    using Common.Agent;
    using Common.Contracts;
    using Common.Settings;
    using Settings;
    using System;
    using System.Data.SqlClient;
    using System.Threading.Tasks;

    internal class VacProcessor : BillingJobProcessorBase
    {
        private readonly VacProcessorSettings settings;
        private readonly CoreSettings _coreSettings;
        double catchupHours;

        public VacProcessor(
            VacProcessorSettings settings,
             CoreSettings coreSettings,
            string instanceIdentifier,
            IStateManager stateManager,
            IAgentManager agentManager,
            ISelbeLixBillingRepositoryFactory repoFactory
            )
            : base(settings, instanceIdentifier, stateManager, agentManager, repoFactory)
        {
            _coreSettings = coreSettings;
            this.settings = settings;

            this.catchupHours = Convert.ToDouble(settings.CatchupHours);
            this.stateManager = stateManager;
        }

        public static string StateName => "VacProcessor";

        /// <summary>
        /// Unlike StateName, the log source name is a different value, so log entries and state
        /// entries use separate names.
        /// </summary>
        public static readonly string LogSourceName = "GeneralTasksProcessor";


        internal override Task<bool> DoProcessing()
        {
            return Task.FromResult(false);
        }



    }
}
