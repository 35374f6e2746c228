/*
 * Holds one heartbeat from a component on an agent computer, with a flag for master status; new
 * instances get the current UTC time.
 */
using System;

namespace SelbeLix.WAP.Billing.Common.Agent
{
    public class AgentComponentHeartbeatInfo : IAgentComponentHeartbeatData
    {
        public long Id { get; set; }

        public string ComputerName { get; set; }

        public string ComponentId { get; set; }

        public bool IsMaster { get; set; }

        public string Message { get; set; }

        public DateTime Timestamp { get; set; }

        public AgentComponentHeartbeatInfo()
        {
            Timestamp = DateTime.UtcNow;
        }

        /// <summary>
        /// this() sets Timestamp first, so Map, with data as its source, runs afterwards.
        /// </summary>
        public AgentComponentHeartbeatInfo(IAgentComponentHeartbeatData data) : this()
        {
            DataMapper.Map(data, this);
        }
    }
}
