/*
 * Polls the billing database for agent commands addressed to this computer and runs each through a
 * command-line tool host that holds AgentCommands. The constructor wires a Scheduler to
 * ProcessEventsHandlerAsync; Start invokes it, while CloseAsync and Stop shut it down. Each
 * command's output is read back from CommandResultWriter by command id and stored on the command
 * record.
 */
using SelbeLix.Common.CommandLineParser;
using SelbeLix.WAP.Billing.AgentService.Commands;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Agent;
using SelbeLix.WAP.Billing.Persistence.Sql.Repositories;
using SelbeLix.WAP.Billing.UsageAggregator;
using System;
using System.Data.Entity;
using System.Threading.Tasks;

namespace SelbeLix.WAP.Billing.AgentService
{
	internal class AgentCommandProcessor
	{
		public static readonly string LogSourceName = "AgentCommandProcessor";
		private readonly ISelbeLixBillingRepositoryFactory _repositoryFactory;

		public ISelbeLixBillingRepositoryFactory RepositoryFactory
		{
			get { return _repositoryFactory; }
		}


		protected Scheduler Scheduler;
		protected string TypeName
		{
			get { return GetType().Name; }
		}
		private TimeSpan _pollingInterval;
		private TimeSpan _errorBackoffInterval;
		private readonly ToolUtil _tool;

		public AgentCommandProcessor(UsageAggregatorMain usageAggregator, ISelbeLixBillingRepositoryFactory repositoryFactory)
		{
			_repositoryFactory = repositoryFactory;

			_tool = new ToolUtil() { Writer = CommandResultWriter.TraceWriter };
			_tool.AddTool(new AgentCommands(usageAggregator, repositoryFactory));
			_pollingInterval = TimeSpan.FromSeconds(10);
			_errorBackoffInterval = TimeSpan.FromSeconds(40);

			Scheduler = new Scheduler(TypeName, ProcessEventsHandlerAsync, _errorBackoffInterval);
		}

		public void Start()
		{
			Scheduler.Invoke();
		}

		public virtual Task<bool> CloseAsync(TimeSpan timeout)
		{
			if (Scheduler == null)
				return Task.FromResult(true);

			return Scheduler.StopAsync(timeout);
		}

		/// <summary>
		/// Sends a heartbeat, then calls DoProcessing until it returns false or the scheduler is
		/// stopping; the returned TimeSpan goes back to the Scheduler.
		/// </summary>
		internal async Task<TimeSpan> ProcessEventsHandlerAsync()
		{
			AggregatorAgentContext.HeartBeat(RepositoryFactory, TypeName);
			bool isContinue = true;
			int errorCount = 5;
			while (!Scheduler.IsStopping && isContinue)
			{
				AggregatorAgentContext.HeartBeat(RepositoryFactory, TypeName);

				bool hasError = false;
				try
				{
					isContinue = DoProcessing();
				}
				catch (Exception e)
				{
					Log.WriteWarning(TypeName, "EventProcessingError: {0}", e.ToString());
					e.IsFatal();
					hasError = true;
				}

				if (hasError)
				{
					// Five failures share one counter: the first four each wait 40 seconds and
					// retry, and the fifth returns 40 + 3 × 10 = 70 seconds instead of the
					// 10-second polling interval.
					if (--errorCount > 0)
						await Task.Delay(_errorBackoffInterval);
					else
					{
						Log.WriteError(TypeName, "Delaying Processing");
						return TimeSpan.FromSeconds(_errorBackoffInterval.TotalSeconds + (_pollingInterval.TotalSeconds * 3));
					}
				}

			}
			return _pollingInterval;
		}

		/// <summary>
		/// Passes each command's name and id to the tool host as arguments; the only return is
		/// false, so one completed pass ends the handler's loop.
		/// </summary>
		private bool DoProcessing()
		{
			using (var db = RepositoryFactory.Create())
			{
				foreach (var cmd in db.GetAgentCommands(UsageAggregatorMain.ComputerName))
				{
					try
					{
						_tool.Main(new[] { cmd.Name, cmd.Id.ToString() });
						cmd.Result = CommandResultWriter.Get(cmd.Id.ToString());
						cmd.Status = CommandStatusEnum.CompletedSuccess;
						cmd.CompletedTime = DateTime.UtcNow;
						// Saving per command keeps finished statuses even if a later command's
						// save fails.
						db.SaveChanges();
					}
					catch (Exception e) {
						cmd.Status = CommandStatusEnum.CompletedWithError;
						cmd.CompletedTime = DateTime.UtcNow;
						cmd.Result = e.ToString();
						db.SaveChanges();
					}
				}
			}
			return false;
		}


		public void Stop()
		{
			CloseAsync(TimeSpan.FromMinutes(1)).Wait(TimeSpan.FromMinutes(1));
		}
	}
}
