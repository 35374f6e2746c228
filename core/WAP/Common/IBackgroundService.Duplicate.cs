/*
 * Contract for a background service that reports a health snapshot: identity, address, status and
 * timestamps. The status values start at 1, so an unassigned AgentHealthStatus (0) matches no
 * named member.
 */
using System;

namespace SelbeLix.WAP.Common
{
    public interface IBackgroundService
    {
        IAgentHealthData GetHealth();
    }

    public enum AgentHealthStatus
    {
        Unknown = 1,
        Healthy = 2,
        Busy = 3,
        Stopped = 4,
        Unhealthy = 5,
        Starting = 6,
        Stopping = 7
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
