/*
 * Declares the storage operations behind agents: adding commands and recording their results,
 * adding or updating agent status, writing heartbeats and logs, and reading commands, settings,
 * heartbeats and logs per computer. The heartbeat and log queries take Expression filters rather
 * than delegates, so a LINQ provider can translate the predicate instead of running it in memory.
 */
using SelbeLix.WAP.Billing.Common.Contracts;
using System;
using System.Collections.Generic;

namespace SelbeLix.WAP.Billing.Common.Agent
{
    public interface IAgentRepository : IRepository
    {
        #region Commands related

        IAgentCommandData AddAgentCommand(IAgentCommandData command);
        /// <summary>
        /// Takes the command id with the final status, result text and completion time, not a whole
        /// command record.
        /// </summary>
        void UpdateAgentCommandResult(long commandId, CommandStatusEnum status, string result, DateTime completedTime);

        #endregion

        void AddOrUpdateAgentStatus(IAgentData agentData);
        IEnumerable<IAgentData> GetAgents();
        IAgentData GetAgent(string computerName);

        #region AgentHeartBeat

        void UpdateAgentHeartBeat(IAgentComponentHeartbeatData heartbeatData);

 

        #endregion

        #region Logs

        void WriteAgentLog(IAgentLogData logData);
       

        #endregion

        IEnumerable<IAgentCommandData> GetAgentCommands(string computerName);

        IAgentCommandData GetAgentCommand(int cmdId);

        IEnumerable<IAppSettingData> GetAgentSettings(string computerName);

        IEnumerable<IAgentComponentHeartbeatData> GetAgentHeartbeats(System.Linq.Expressions.Expression<Func<IAgentComponentHeartbeatData, bool>> filter, int count);
        IEnumerable<IAgentLogData> GetAgentLogs(System.Linq.Expressions.Expression<Func<IAgentLogData, bool>> filter, int count);
        /// <summary>
        /// Unlike the two queries above, this one also takes a sort property name and an optional
        /// skip and take, and returns a QueryResult rather than a plain sequence.
        /// </summary>
        Microsoft.WindowsAzure.Management.Models.QueryResult<IAgentLogData> GetSortedandFilteredAgentLogs(System.Linq.Expressions.Expression<Func<IAgentLogData, bool>> filter, string sortProperty, int? skip, int? take);
    }
}
