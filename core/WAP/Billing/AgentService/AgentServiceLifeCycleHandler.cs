/*
 * Starts and stops the billing agent's two workers. OnStart reads the "DefaultConnection" database
 * setting, builds one repository factory, and starts the usage aggregator and then the command
 * processor, which is given the aggregator. OnStop stops them in the reverse order and logs the
 * outcome.
 */
using SelbeLix.Billing.Contracts;
using SelbeLix.WAP.Billing.Persistence.Sql;
using SelbeLix.WAP.Billing.UsageAggregator;
using System;

namespace SelbeLix.WAP.Billing.AgentService
{
    /// <summary>
    /// Starts and stops the billing agent: the usage aggregator on the "DefaultConnection"
    /// database and the processor of the agent commands queued in that database.
    /// </summary>
    public class AgentServiceLifeCycleHandler
    {
        private readonly string _serviceName;
        private readonly ILog _log;
        private UsageAggregatorMain _usageAggregatorMain;
        private AgentCommandProcessor _agentCommandProcessor;

        public AgentServiceLifeCycleHandler(string serviceName, ILog log)
        {
            _serviceName = serviceName;
            _log = log;
        }

        public void OnStart()
        {
            var databaseSetting = PersistenceFactoryForBillingAgent.GetDatabaseSettingFromWebConfig("DefaultConnection");
            var repoFactory = new CABillingRepoFactory(databaseSetting);
            // The aggregator is created with isDbInitialized set to false.
            _usageAggregatorMain = new UsageAggregatorMain(_serviceName, repoFactory, isDbInitialized: false);
            _usageAggregatorMain.Start();
            // Created after the aggregator has started, because it takes the running aggregator.
            _agentCommandProcessor = new AgentCommandProcessor(_usageAggregatorMain, repoFactory);
            _agentCommandProcessor.Start();
            // Failures in OnStart are not caught here and reach the caller.
            _log.WriteInfo("{0} started.", _serviceName);
        }

        public void OnStop()
        {
            try
            {
                // The processor stops first, so no command reaches an aggregator that is stopping.
                // The null checks make a stop before any start harmless.
                _agentCommandProcessor?.Stop();
                _usageAggregatorMain?.Stop();
                _log.WriteInfo("{0} stopped.", _serviceName);
            }
            catch (Exception e)
            {
                // A failed stop is logged and not rethrown, so shutdown continues.
                _log.WriteError("{0} stop failed: {1}", _serviceName, e.ToString());
            }
        }
    }
}
