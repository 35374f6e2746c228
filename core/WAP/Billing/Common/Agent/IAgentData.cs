/*
 * Describes the stored status of one agent computer: its address, version, type, last update time,
 * and its status both as an enum and as a string.
 */
using System;

namespace SelbeLix.WAP.Billing.Common.Agent
{
    public interface IAgentData
    {
        string ComputerName { get; set; }
        string IpAddress { get; set; }
        
        DateTime LastUpdatedTime { get; set; }

        AgentStatusEnum Status { get; set; }

        int AgentVersion { get; set; }
        
        string StatusString { get; set; }

        string AgentType { get; set; }
    }
}
