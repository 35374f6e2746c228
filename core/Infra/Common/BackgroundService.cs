/*
 * Declares the health contract for background services. GetHealth returns an IAgentHealthData
 * record with the agent's identity, network endpoint, timestamps, enabled flag and an
 * AgentHealthStatus.
 */
using System;

namespace SelbeLix.Infra.Common
{
    public enum AgentHealthStatus
    {
        /// <summary>
        /// Numbering starts at 1, so a default-initialized status (value 0) matches no named
        /// member.
        /// </summary>
        Unknown = 1,
        Healthy,
        Busy,
        Stopped,
        Unhealthy,
        Starting,
        Stopping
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

    public interface IBackgroundService
    {
        IAgentHealthData GetHealth();  
    }
}
