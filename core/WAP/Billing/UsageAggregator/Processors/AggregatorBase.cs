/*
 * This class adds no members of its own. It only passes either a settings object with an agent
 * manager, or the batch size, polling interval, error backoff, master lease expiry, state manager
 * and repository factory one by one, to BillingJobProcessorBase. This gives the collecting
 * processors one shared base type.
 */
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Agent;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.UsageAggregator.Settings;
using System;

namespace SelbeLix.WAP.Billing.UsageAggregator.Processors
{
    /// <summary>
    /// Base of the jobs that aggregate or collect billing data: a billing job on the repository.
    /// </summary>
    internal abstract class AggregatorBase : BillingJobProcessorBase
    {
        /// <summary>
        /// Takes the timing and batch values from the settings object and passes the agent manager
        /// on.
        /// </summary>
        protected AggregatorBase(JobProcessorBaseSettings settings, string instanceIdentifier, IStateManager stateManager,
            IAgentManager agentManager, ISelbeLixBillingRepositoryFactory repoFactory)
            : base(settings, instanceIdentifier, stateManager, agentManager, repoFactory)
        {
        }

        /// <summary>
        /// Takes each value separately and passes no agent manager.
        /// </summary>
        protected AggregatorBase(int batchSize, TimeSpan pollingInterval, TimeSpan errorBackoffInterval, string instanceIdentifier,
            TimeSpan isMasterExpiration, IStateManager stateManager, ISelbeLixBillingRepositoryFactory repoFactory)
            : base(batchSize, pollingInterval, errorBackoffInterval, instanceIdentifier, isMasterExpiration, stateManager, repoFactory)
        {
        }
    }
}
