/*
 * Exposes agent commands, grouped under Agent Commands, that start or stop all usage-aggregator
 * processors and record a confirmation message under the given command id.
 */
using SelbeLix.Common.CommandLineParser;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.UsageAggregator;

namespace SelbeLix.WAP.Billing.AgentService.Commands
{
	public class AgentCommands : CommandLineBase, ICommandLine
	{
		private readonly UsageAggregatorMain _usageAggregator;
		private readonly  ISelbeLixBillingRepositoryFactory _repositoryFactory;

		public AgentCommands(UsageAggregatorMain usageAggregator, ISelbeLixBillingRepositoryFactory repositoryFactory)
		{
			_usageAggregator = usageAggregator;
			_repositoryFactory = repositoryFactory;
		}

		[CommandLine(Group = "Agent Commands")]
		public void StartAllProcessors(string commandId)
		{
			// With no aggregator the method does nothing, so no result is recorded and the
			// processor's lookup returns null.
			if (_usageAggregator != null)
			{
				_usageAggregator.Start();
				CommandResultWriter.Add(commandId, "Started All Processors");
			}
		}

		[CommandLine(Group = "Agent Commands")]
		public void StopAllProcessors(string commandId)
		{
			if (_usageAggregator != null)
			{
				_usageAggregator.Stop();
				CommandResultWriter.Add(commandId, "Stopped All Processors");
			}
		}
	}
}
