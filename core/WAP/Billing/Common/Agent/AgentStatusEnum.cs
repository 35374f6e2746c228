/*
 * Defines agent lifecycle states; the last three members alias earlier values, so Started and
 * Running compare equal.
 */
namespace SelbeLix.WAP.Billing.Common.Agent
{
    public enum AgentStatusEnum
    {
        Unknown = 0,
        Starting = 1,
        Running = 2,
        Stoping = 3,
        Stopped = 4,
        Error = 5,
        ALL = 6,

        // Names the usage aggregator's host uses.
        Initializing = Starting,
        Started = Running,
        Stopping = Stoping
    }
}
