/*
 * Describes one heartbeat row for a component on an agent computer, with a master flag, a message
 * and a timestamp.
 */
using System;

namespace SelbeLix.WAP.Billing.Common.Agent
{
    public interface IAgentComponentHeartbeatData
    {
        
        long Id { get; set; }
        string ComputerName { get; set; }
        string ComponentId { get; set; }
        bool IsMaster { get; set; }
        string Message { get; set; }
        DateTime Timestamp { get; set; }
    }
}
