/*
 * Adds a billing repository factory to the shared polling job processor and connects heartbeat
 * reporting to it. Both constructors store the factory and then assign SendHeartBeat to
 * DoHeartBeat once the base constructor has run. After that, every heartbeat the base loop raises
 * is reported through the agent context for that factory.
 */
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Agent;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.UsageAggregator.Settings;
using System;
using System.Net;

namespace SelbeLix.WAP.Billing.UsageAggregator.Processors
{
    internal abstract class BillingJobProcessorBase : JobProcessorBase
    {
        protected readonly ISelbeLixBillingRepositoryFactory RepoFactory;
        protected BillingJobProcessorBase(JobProcessorBaseSettings settings,
            string instanceIdentifier, IStateManager stateManager,
            IAgentManager agentManager,
            ISelbeLixBillingRepositoryFactory repoFactory)
            : base(settings, instanceIdentifier, stateManager, agentManager)
        {
            RepoFactory = repoFactory;
            // The base class leaves SendHeartBeat unset, and the base loop calls it with ?. so
            // without this assignment heartbeats would be skipped without any error.
            SendHeartBeat = DoHeartBeat;            
        }

        protected BillingJobProcessorBase(int batchSize,
            TimeSpan pollingInterval,
            TimeSpan errorBackoffInterval,
            string instanceIdentifier,
            TimeSpan isMasterExpiration,
            IStateManager stateManager,
            ISelbeLixBillingRepositoryFactory repoFactory)
            : base(batchSize, pollingInterval, errorBackoffInterval, instanceIdentifier, isMasterExpiration, stateManager)
        {
            RepoFactory = repoFactory;
            SendHeartBeat = DoHeartBeat;
        }

        /// <summary>
        /// Builds a heartbeat record stamped with this machine's host name and the current UTC
        /// time. It passes the record to the agent manager from the context built on RepoFactory,
        /// rather than to the agentManager field the base class holds. Because the method is
        /// virtual, a subclass can replace this reporting.
        /// </summary>
        public virtual void DoHeartBeat(string componentId, bool isMaster = true,string message = null)
        {
            AggregatorAgentContext.GetContext(RepoFactory).AgentManager.HeartBeat(
               new AgentComponentHeartbeatInfo()
               {
                   ComponentId = componentId,
                   ComputerName = Dns.GetHostName(),
                   IsMaster = isMaster,
                   Message = message,
                   Timestamp = DateTime.UtcNow
               });
        }
    }
}
