/*
 * Defines the health states an agent can report and the record for one agent: its identity,
 * network endpoint, status with a message, timestamps and an enabled flag.
 */
using System;

namespace SelbeLix.WAP.Common
{
    public enum AgentHealthStatus
    {
        /// <summary>
        /// Numbering starts at 1, so default(AgentHealthStatus), which is 0, matches no named
        /// member.
        /// </summary>
        Unknown = 1,
        Healthy=2,
        Busy = 3,
        Stopped = 4,
        Unhealthy = 5,
        Starting = 6,
        Stopping = 7,
        Inprocess = 8,
    }

    public interface IAgentHealthData
    {
        string AgentId { get; set; }
        string MachineName { get; set; }
        string IPAddress { get; set; }
        int Port { get; set; }
        DateTime Timestamp { get; set; }
        AgentHealthStatus HealthStatus { get; set; }
        string Message { get; set; }

        bool IsEnabled { get; set; }
        DateTime LastUpdateTimestamp { get; set; }
    }
}
