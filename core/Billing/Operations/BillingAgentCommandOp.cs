/*
 * Fans one named command out to the billing agents selected by type and status, then tracks those
 * commands until they settle. Execute loads every agent from the billing store, queues a command
 * record for each match, saves once, and then either returns at once or hands back an async result
 * whose AsyncState is the comma-joined command ids. GetAsyncResult is later called with that
 * state, rereads each command, and keeps returning an async result over the still-pending ids
 * until none remain. At that point any failure outranks the successes in the final result.
 */
namespace SelbeLix.Billing.Operations
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Infra.Operations.Common;
    using Infra.Operations.Common.OperationContracts;
    using SelbeLix.WAP.Billing.Common.Agent;
    using SelbeLix.WAP.Billing.Persistence.Sql;

    /// <summary>
    /// This operation enqueues a command to execute on the matching billing agents and optionally waits for their completion.
    /// </summary>
    public class BillingAgentCommandOp : AbstractOperation
    {
        /// <summary>
        /// Stored on every queued command, and also used as the prefix of the output key written on
        /// success, so "Restart" yields "Restart_SucceededAgents".
        /// </summary>
        public string CommandName { get; set; }
        /// <summary>
        /// Copied as-is into each command's ParametersJson, so every targeted agent receives the
        /// same value.
        /// </summary>
        public string Arguments { get; set; }
        /// <summary>
        /// When true, Execute reports success right after saving the commands and no polling is
        /// requested.
        /// </summary>
        public bool IsNotWaitForCompletion { get; set; }
        /// <summary>
        /// Null or empty matches any agent; otherwise the agent's AgentType must match exactly,
        /// with case counted.
        /// </summary>
        public string AgentType { get; set; }
        /// <summary>
        /// Null, empty, or the name of AgentStatusEnum.ALL matches every agent; any other value
        /// must equal the agent's StatusString exactly.
        /// </summary>
        public string AgentStatus { get; set; }

        public BillingAgentCommandOp(JsonParameters inputParameters) : base(inputParameters)
        {
        }

        public override OperationResult Execute()
        {
            List<IAgentCommandData> pendingCommands = new List<IAgentCommandData>();
            var settings = PersistenceFactoryForBillingAgent.GetDatabaseSettingFromWebConfig("DefaultConnection");
            using (var repo = new CABillingRepoFactory(settings).Create())
            {
                IList<IAgentData> agents = repo.GetAgents().ToList();
                foreach (IAgentData agent in agents)
                {
                    if (!string.IsNullOrEmpty(AgentType) && agent.AgentType != AgentType)
                    {
                        continue;
                    }

                    if (!string.IsNullOrEmpty(AgentStatus) && AgentStatus != AgentStatusEnum.ALL.ToString() && AgentStatus != agent.StatusString)
                    {
                        continue;
                    }

                    // CreatedTime is read in UTC once per agent, so commands queued in one call
                    // can carry slightly different times.
                    var command = repo.AddAgentCommand(new AgentCommandInfo() { Name = CommandName, AgentComputerName = agent.ComputerName, ParametersJson = Arguments, CreatedTime = DateTime.UtcNow });
                    pendingCommands.Add(command);
                }

                // A single save after the loop persists all queued commands together; the
                // collected command objects are read for their Id only after this point.
                repo.SaveChanges();
            }

            // With no matching agent there is nothing to wait for, so success is returned even
            // though no command was sent.
            if (pendingCommands.Count == 0)
            {
                return OperationResult.GetSuccess("No Agents Found with Status:" + AgentStatus);
            }

            return IsNotWaitForCompletion ? OperationResult.GetSuccess("Enqueued all agent commands") : GetAsyncOperationResult(pendingCommands);
        }

        public override OperationResult GetAsyncResult(string asyncState)
        {
            // Empty entries are dropped, so an empty state yields no ids and falls through to a
            // success with an empty agent list; entries that are not ints are skipped silently,
            // e.g. "12,,x,13" checks only 12 and 13.
            string[] commandIds = asyncState.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

            List<IAgentCommandData> pendingCommands = new List<IAgentCommandData>();
            List<IAgentCommandData> successfulCommands = new List<IAgentCommandData>();
            List<IAgentCommandData> failedCommands = new List<IAgentCommandData>();

            var settings = PersistenceFactoryForBillingAgent.GetDatabaseSettingFromWebConfig("DefaultConnection");
            using (var repo = new CABillingRepoFactory(settings).Create())
            {
                foreach (string stringCommandId in commandIds)
                {
                    int commandId;
                    if (int.TryParse(stringCommandId, out commandId))
                    {
                        IAgentCommandData command = repo.GetAgentCommand(commandId);
                        // These three statuses mean the command is still running; FAILED is the
                        // only failure status, and any other status counts as success.
                        if ((command.Status == CommandStatusEnum.INPROGRESS) || (command.Status == CommandStatusEnum.ENQUEUED) || (command.Status == CommandStatusEnum.PICKEDUP))
                        {
                            pendingCommands.Add(command);
                        }
                        else if (command.Status == CommandStatusEnum.FAILED)
                        {
                            failedCommands.Add(command);
                        }
                        else
                        {
                            successfulCommands.Add(command);
                        }
                    }
                }
            }

            // Any pending command makes the whole result async again, built only from the pending
            // ids, so commands settled in this poll are not carried into the next state.
            if (pendingCommands.Count > 0)
            {
                return GetAsyncOperationResult(pendingCommands);
            }

            // A single failure turns the result into an error that lists only the failed commands;
            // the successful ones are not reported then.
            if (failedCommands.Count > 0)
            {
                IEnumerable<string> failedMessages =
                    failedCommands.Select(c => string.Format("Agent: {0}, Command Id: {1}, Result: {2}", c.AgentComputerName, c.Id, c.Result));
                return OperationResult.GetCompletedWithError("One or more Agent Commands Failed. " + string.Join(Environment.NewLine, failedMessages));
            }

            string combinedMessage = string.Join(Environment.NewLine, successfulCommands.Select(c => string.Format("Agent: {0}, Command Id: {1}, Result: {2}", c.AgentComputerName, c.Id, c.Result)));
            JsonParameters param = new JsonParameters();
            string successAgents = String.Join(",", successfulCommands.Select(c => c.AgentComputerName));
            // For example, CommandName "Restart" with agents A and B succeeding gives the output
            // Restart_SucceededAgents = "A,B".
            param.Add(CommandName + "_SucceededAgents", successAgents);
            return OperationResult.GetSuccessWithResult("Command Succeeded. " + combinedMessage, param);
        }

        /// <summary>
        /// Builds the CompletedAsync result that asks the caller to poll GetAsyncResult; the
        /// message names the agents still outstanding, and AsyncState carries their ids in the
        /// comma-separated form GetAsyncResult parses.
        /// </summary>
        private static OperationResult GetAsyncOperationResult(List<IAgentCommandData> pendingCommands)
        {
            var commandIdString = GetEnqueuedCommandIds(pendingCommands);
            var agentsPendingString = String.Join(",", pendingCommands.Select(c => c.AgentComputerName));
            return new OperationResult
            {
                ResultStatus = OperationResultStatus.CompletedAsync,
                ResultMessage = "Enqueued agent commands waiting for completion. Agents Not Completed: " + agentsPendingString,
                AsyncState = commandIdString
            };
        }

        private static string GetEnqueuedCommandIds(List<IAgentCommandData> commands)
        {
            return string.Join(",", commands.Select(c => c.Id.ToString()));
        }
    }
}
