/*
 * Holds one log entry from an agent component, routing every Timestamp assignment through
 * ConsiderAsUtcTime before storing it in _timeStamp.
 */
using System;

namespace SelbeLix.WAP.Billing.Common.Agent
{
    public class AgentLogInfo : IAgentLogData
    {
        private DateTime _timeStamp;

        public string ComponentId { get; set; }

        public string ComputerName { get; set; }

        public long Id { get; set; }

        public LogLevel LogLevel { get; set; }

        public string LogLevelString { get; set; }

        public string Message { get; set; }

        public DateTime Timestamp
        {
            get => _timeStamp;
            set
            {
                // this is used to handle mixed times - when both timekind.local and timekind.utc are used.
                _timeStamp = value.ConsiderAsUtcTime();
            }
        }

        public AgentLogInfo()
        {
            // Assigned through the property, so the default time also passes through
            // ConsiderAsUtcTime; a Timestamp mapped from data goes through the same setter if Map
            // sets it.
            Timestamp = DateTime.UtcNow;
        }

        public AgentLogInfo(IAgentLogData data) : this()
        {
            DataMapper.Map(data, this);
        }
    }
}
