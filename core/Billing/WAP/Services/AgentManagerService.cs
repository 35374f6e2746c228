/*
 * Stores and reads agent status, heartbeats, logs, commands and settings through a repository that
 * each call creates from the injected factory and disposes before returning, so no repository
 * outlives a call. Write methods call SaveChanges inside the same using block. The LogX helpers
 * write to the shared Log and also, when the configured level allows, store an agent log entry
 * through Log. Heartbeat and log writes do nothing when the factory is null and drop any
 * DbException. The sorted log query turns grid options into an order string, a seven-day filter
 * and skip/take paging for the repository.
 */
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Agent;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.DataContracts;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq.Expressions;
using System.Net;
using Microsoft.WindowsAzure.Management.Models;

namespace SelbeLix.Billing.WAP.Services
{
    public class AgentManagerService : IAgentManager
    {
        /// <summary>
        /// Source of a fresh repository for every public call; none is kept as shared state between
        /// calls.
        /// </summary>
        private readonly ISelbeLixBillingRepositoryFactory _factory;

        public AgentManagerService(ISelbeLixBillingRepositoryFactory factory)
        {
            _factory = factory;
        }

        #region IAgentManager Members

        public void UpdateAgentStatus(IAgentData agentData)
        {
            using (var repository = _factory.Create())
            {
                repository.AddOrUpdateAgentStatus(agentData);
                // Commits the added or updated status before the using block disposes the
                // repository.
                repository.SaveChanges();
            }
        }

        public AgentInfo GetAgent(string computerName)
        {
            using (var repository = _factory.Create())
            {
                // The record is wrapped while the repository is still open, before disposal.
                return new AgentInfo(repository.GetAgent(computerName));
            }
        }

        public List<AgentInfo> GetAgents()
        {
            using (var repository = _factory.Create())
            {
                var agents = new List<AgentInfo>();

                // Results are copied into a list inside the using block, so any deferred
                // enumeration finishes before the repository is disposed.
                foreach (IAgentData agentData in repository.GetAgents())
                {
                    agents.Add(new AgentInfo(agentData));
                }

                return agents;
            }
        }

        public void HeartBeat(IAgentComponentHeartbeatData heartbeatData)
        {
            // With a null factory the heartbeat is silently skipped instead of throwing.
            if (_factory != null)
            {
                // A DbException from creating, updating or saving is caught and dropped, so
                // database failures do not reach the caller; other exception types still
                // propagate.
                try
                {
                    using (var repository = _factory.Create())
                    {
                        repository.UpdateAgentHeartBeat(heartbeatData);
                        repository.SaveChanges();
                    }
                }
                catch (DbException)
                {
                }
            }
        }

        public void Log(IAgentLogData logData)
        {
            // Same null-factory and DbException handling as HeartBeat, which WriteAgentLog relies
            // on so logging never fails on database errors.
            if (_factory != null)
            {
                try
                {
                    using (var repository = _factory.Create())
                    {
                        repository.WriteAgentLog(logData);
                        repository.SaveChanges();
                    }
                }
                catch (DbException)
                {
                }
            }
        }

        /// <summary>
        /// Each LogX method writes to the common Log first, then passes the same format and
        /// arguments to WriteAgentLog with the matching level.
        /// </summary>
        public void LogError(string componentId, string message, params object[] args)
        {
            global::SelbeLix.WAP.Billing.Common.Log.WriteError(componentId, message, args);
            WriteAgentLog(componentId, message, args, LogLevel.Error);
        }

        public void LogWarning(string componentId, string message, params object[] args)
        {
            global::SelbeLix.WAP.Billing.Common.Log.WriteWarning(componentId, message, args);
            WriteAgentLog(componentId, message, args, LogLevel.Warning);
        }

        public void LogInfo(string componentId, string message, params object[] args)
        {
            global::SelbeLix.WAP.Billing.Common.Log.WriteInfo(componentId, message, args);
            WriteAgentLog(componentId, message, args, LogLevel.Info);
        }

        public void LogDebug(string componentId, string message, params object[] args)
        {
            global::SelbeLix.WAP.Billing.Common.Log.WriteDebug(componentId, message, args);
            WriteAgentLog(componentId, message, args, LogLevel.Debug);
        }

        private void WriteAgentLog(string componentId, string messageF, object[] args, LogLevel logLevel)
        {
            // An entry is stored only when the configured Log.LogLevel is less than or equal to
            // this entry's level in the enum's numeric order.
            if (global::SelbeLix.WAP.Billing.Common.Log.LogLevel <= logLevel)
            {
                // The message is formatted once here and stored as final text, so the stored entry
                // does not keep the arguments.
                string message = global::SelbeLix.WAP.Billing.Common.Log.GetMessage(messageF, args);

                // Going through Log reuses its null-factory check and DbException handling. The
                // host name records which machine wrote the entry, and the timestamp is UTC.
                this.Log(
                    new AgentLogInfo
                    {
                        ComponentId = componentId,
                        ComputerName = Dns.GetHostName(),
                        LogLevel = logLevel,
                        Message = message,
                        Timestamp = DateTime.UtcNow
                    });
            }
        }

        public ICollection<AgentCommandInfo> GetCommands(string computerName)
        {
            using (var repository = _factory.Create())
            {
                var commands = new List<AgentCommandInfo>();
                foreach (IAgentCommandData commandData in repository.GetAgentCommands(computerName))
                {
                    commands.Add(new AgentCommandInfo(commandData));
                }

                return commands;
            }
        }


        public void UpdateCommandResult(AgentCommandResultInfo result)
        {
            using (var repository = _factory.Create())
            {
                // IsSucess maps to Succeeded or Failed. The completion time is the UTC time of
                // this call, not when the command actually finished.
                repository.UpdateAgentCommandResult(result.CommandId, result.IsSucess ? CommandStatusEnum.Succeeded : CommandStatusEnum.Failed, result.Result, DateTime.UtcNow);
                repository.SaveChanges();
            }
        }

        public ICollection<AppSettingInfo> GetAgentSettings(string computerName)
        {
            using (var repository = _factory.Create())
            {
                var settings = new List<AppSettingInfo>();

                foreach (IAppSettingData setting in repository.GetAgentSettings(computerName))
                {
                    settings.Add(new AppSettingInfo(setting));
                }

                return settings;
            }
        }

        /// <summary>
        /// The filter and count pass to the repository unchanged, and its results are copied before
        /// disposal.
        /// </summary>
        public ICollection<AgentComponentHeartbeatInfo> GetAgentHeartbeats(Expression<Func<IAgentComponentHeartbeatData, bool>> filter, int count)
        {
            using (var repository = _factory.Create())
            {
                var heartbeats = new List<AgentComponentHeartbeatInfo>();

                foreach (IAgentComponentHeartbeatData heartbeatData in repository.GetAgentHeartbeats(filter, count))
                {
                    heartbeats.Add(new AgentComponentHeartbeatInfo(heartbeatData));
                }

                return heartbeats;
            }
        }

        public ICollection<AgentLogInfo> GetAgentLogs(Expression<Func<IAgentLogData, bool>> filter, int count)
        {
            using (var repository = _factory.Create())
            {
                var logs = new List<AgentLogInfo>();

                foreach (IAgentLogData logData in repository.GetAgentLogs(filter, count))
                {
                    logs.Add(new AgentLogInfo(logData));
                }

                return logs;
            }
        }

        public QueryResult<IAgentLogData> GetSortedAndFilteredAgentLogs(Query gridOptions)
        {
            using (var repository = _factory.Create())
            {
                // The window is always the seven days before the current UTC time, and both filter
                // branches apply it.
                var fromDate = DateTime.UtcNow.AddDays(-7);

                var orderBy = GetSortProperty(gridOptions);
                Expression<Func<IAgentLogData, bool>> filterBy = GetFilterExpression(gridOptions, fromDate);
                // Skip and Take from the grid options are passed through for paging.
                return repository.GetSortedandFilteredAgentLogs(filterBy, orderBy, gridOptions.Skip, gridOptions.Take);
            }
        }

        private static string GetSortProperty(Query gridOptions)
        {
            string orderBy;
            var sortProperty = GetInternalSortProperty(gridOptions);

            // The direction check is case-insensitive through ToLower. A null or any other value
            // gives ascending order. For example, SortProperty "Timestamp" with "Descending"
            // yields "Timestamp DESC, Id".
            if (gridOptions.SortDirection != null && gridOptions.SortDirection.ToLower() == "descending")
            {
                // Id is appended as an ascending tiebreaker so rows with equal sort values keep a
                // stable order across pages.
                orderBy = sortProperty + " DESC, Id";
            }
            else
            {
                orderBy = sortProperty + ", Id";
            }

            return orderBy;
        }

        private static Expression<Func<IAgentLogData, bool>> GetFilterExpression(Query gridOptions, DateTime fromDate)
        {
            Expression<Func<IAgentLogData, bool>> filterBy = null;
            if (!string.IsNullOrEmpty(gridOptions.Filter))
            {
                // The lambda captures gridOptions, so Filter is read whenever the expression is
                // evaluated. Entries match when the computer name contains the filter text.
                filterBy = (IAgentLogData d) => d.Timestamp >= fromDate && d.ComputerName.Contains(gridOptions.Filter);
            }
            else
            {
                filterBy = (IAgentLogData d) => d.Timestamp >= fromDate;
            }

            return filterBy;
        }

        private static string GetInternalSortProperty(Query gridOptions)
        {
            // The map returns each name unchanged; it serves as an allow-list, so only these six
            // names can reach the order string. It is rebuilt on every call.
            var sortPropertyMap = new Dictionary<string, string>()
            {
                { "Id", "Id" },
                { "ComputerName", "ComputerName" },
                { "ComponentId", "ComponentId" },
                { "Timestamp", "Timestamp" },
                { "LogLevelString", "LogLevelString" },
                { "Message", "Message" }
            };

            var sortProperty = gridOptions.SortProperty;

            if (string.IsNullOrWhiteSpace(sortProperty))
            {
                // A null, empty or whitespace sort property falls back to Id.
                sortProperty = "Id";
            }

            if (!sortPropertyMap.ContainsKey(sortProperty))
            {
                // Unknown names throw. Lookup uses the default case-sensitive comparer, so
                // "timestamp" is rejected while "Timestamp" is accepted.
                throw new ApplicationException("GetSortedAndFilteredAgentLogs - No such property to sort on: " + sortProperty);
            }

            return sortPropertyMap[sortProperty];
        }

        #endregion IAgentManager Members
    }
}
