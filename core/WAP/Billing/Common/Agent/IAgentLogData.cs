/*
 * Describes one log row written by a component on an agent computer, with its level both as an
 * enum and as a string.
 */
using System;
namespace SelbeLix.WAP.Billing.Common.Agent
{
    public interface IAgentLogData
    {
        string ComponentId { get; set; }
        string ComputerName { get; set; }
        long Id { get; set; }
        LogLevel LogLevel { get; set; }
        string LogLevelString { get; set; }
        string Message { get; set; }
        DateTime Timestamp { get; set; }
    }
}
