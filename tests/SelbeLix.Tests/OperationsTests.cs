using System;
using System.IO;
using System.Linq;
using System.Threading;
using SelbeLix.Infra.Operations.Common;
using SelbeLix.Infra.Operations.Common.CommonOperations;
using SelbeLix.Infra.Operations.Common.Invoker;
using SelbeLix.Operations.DeploymentService;
using SelbeLix.WAP.VConnect.Common.Operations;
using Xunit;

namespace SelbeLix.Tests
{
	/// <summary>
	/// A template of command-line operations is queued on the in-memory repository, the deployment
	/// queue runs its operations in order and the deployment's end state is stored.
	/// </summary>
	public class OperationsTests
	{
		private const string Agent = "agent1";

		private static OperationTemplateItem CommandLine(string fileName, string arguments, string workingDirectory, bool notWait = false)
		{
			var item = new OperationTemplateItem { Name = typeof(ExecuteCommandLineOp).AssemblyQualifiedName, Label = fileName };
			item.Params.Add("FileName", fileName);
			item.Params.Add("Arguments", arguments);
			item.Params.Add("WorkingDirectory", workingDirectory);
			item.Params.Add("NotWaitForCompletion", notWait.ToString());
			return item;
		}

		private static LocalAgentOperationsRepository Run(params OperationTemplateItem[] operations)
		{
			var template = new OperationTemplate { Name = "Test" };
			template.Operations.AddRange(operations);
			var repository = new LocalAgentOperationsRepository();
			repository.Add(new DeploymentInfo { DeploymentId = 1, AssignedAgentId = Agent, Status = OperationExecutionStatus.Created, OperationTemplateJson = template.ToString(), InputParameters = new JsonParameters() });
			var settings = new TemplateProcessorSettings { OperationAsyncCheckWaitTimeSeconds = 1, OperationRetryWaitTimeSeconds = 2, OperationExectionTimeoutHours = 1 };
			var queue = new LocalDeploymentQueue(1, new AgentDataService(Agent, repository), new DefaultOperationsProviderFactory(), settings);

			queue.Add(repository.GetDeployment(1));
			var until = DateTime.UtcNow.AddSeconds(60);
			while (DateTime.UtcNow < until && !(repository.Deployments[1].Status == OperationExecutionStatus.Completed || repository.Deployments[1].Status == OperationExecutionStatus.Error))
			{
				Thread.Sleep(100);
			}
			return repository;
		}

		[Fact]
		public void QueuedTemplateRunsInOrderRetriesAFailedStepAndCompletes()
		{
			var dir = Path.Combine(Path.GetTempPath(), "ops-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			// The first step starts, without waiting, a command that puts the second step's program in
			// place a second later, so the second step fails once and succeeds when it is retried.
			var repository = Run(
				CommandLine("/bin/sh", "-c \"sleep 1; cp /bin/echo tool\"", dir, notWait: true),
				CommandLine(Path.Combine(dir, "tool"), "done", dir));

			var deployment = repository.Deployments[1];
			var ops = repository.Operations[1].OrderBy(o => o.Order).ToList();
			Assert.Equal(OperationExecutionStatus.Completed, deployment.Status);
			Assert.Equal("Completed successfully.", deployment.Message);
			Assert.All(ops, o => Assert.Equal(OperationResultStatus.CompletedWithSuccess, o.ResultStatus));
			Assert.True(ops[0].CompletedTime <= ops[1].StartTime);
			Assert.Equal(1, ops[0].RetryCount);
			Assert.Equal(2, ops[1].RetryCount);
			Assert.Equal("done", deployment.InputParameters["output"].Trim());
		}

		[Fact]
		public void StartedCommandWritingMoreThanAPipeHoldsRunsToItsEnd()
		{
			var dir = Path.Combine(Path.GetTempPath(), "ops-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			// The first step starts, without waiting, a command that writes 200 kB before it puts the
			// second step's program in place.
			var repository = Run(
				CommandLine("/bin/sh", "-c \"yes | head -c 200000; cp /bin/echo tool\"", dir, notWait: true),
				CommandLine(Path.Combine(dir, "tool"), "done", dir));

			Assert.Equal(OperationExecutionStatus.Completed, repository.Deployments[1].Status);
			Assert.Equal("done", repository.Deployments[1].InputParameters["output"].Trim());
		}

		[Fact]
		public void FailingStepEndsTheDeploymentInError()
		{
			var dir = Path.GetTempPath();
			var repository = Run(
				CommandLine("/bin/sh", "-c \"exit 3\"", dir),
				CommandLine("/bin/echo", "never", dir));

			var ops = repository.Operations[1].OrderBy(o => o.Order).ToList();
			Assert.Equal(OperationExecutionStatus.Error, repository.Deployments[1].Status);
			Assert.Equal(OperationResultStatus.CompletedWithError, ops[0].ResultStatus);
			Assert.Equal(OperationExecutionStatus.Queued, ops[1].ExecutionStatus);
		}
	}
}
