/*
 * Declares the agent operations at service level: reading agents, recording status, heartbeats and
 * logs, fetching a computer's commands and settings, and storing command results. The three
 * logging methods named for a level take a message plus params arguments, while Log takes a whole
 * log record.
 */
using SelbeLix.WAP.Billing.Common.DataContracts;
using System.Collections.Generic;

namespace SelbeLix.WAP.Billing.Common.Agent
{
    public interface IAgentManager
    {
        #region CRUD

        AgentInfo GetAgent(string computerName);
        List<AgentInfo> GetAgents();
        void UpdateAgentStatus(IAgentData agentData);
        void HeartBeat(IAgentComponentHeartbeatData hearbeatData);
        void Log(IAgentLogData logData);
        void LogError(string componentId, string message, params object[] args);
        void LogWarning(string componentId, string message, params object[] args);
        void LogInfo(string componentId, string message, params object[] args);

        ICollection<AgentCommandInfo> GetCommands(string computerName);
        void UpdateCommandResult(AgentCommandResultInfo result);
        ICollection<DataContracts.AppSettingInfo> GetAgentSettings(string computerName);

        #endregion
    }
}
