/*
 * Describes an agent computer, namely its address, status, version, type and last update time,
 * plus string constants for the two agent types used here.
 */
using System;

namespace SelbeLix.WAP.Billing.Common.Agent
{
    public class AgentInfo : IAgentData
    {
        public string ComputerName { get; set; }

        public string IpAddress { get; set; }

        /// <summary>
        /// Last updated time in UTC.
        /// </summary>
        public DateTime LastUpdatedTime { get; set; }

        public AgentStatusEnum Status { get; set; }

        public int AgentVersion { get; set; }
        public string StatusString { get; set; }

        public string AgentType { get; set; }

        public AgentInfo()
        {
            LastUpdatedTime = DateTime.UtcNow;
        }

        public AgentInfo(IAgentData data) : this()
        {
            DataMapper.Map(data, this);
	    // Runs after mapping, so a source with a null or empty AgentType ends up as
	    // BillingAgentService; the parameterless constructor leaves AgentType null.
	    if (string.IsNullOrEmpty(AgentType))
	    {
                AgentType = AgentTypeConstants.BillingAgentService;
	    }
        }
    }

    public class AgentTypeConstants
    {
        public const string ApiService = "ApiService";
        public const string BillingAgentService = "BillingAgentService";
        public AgentTypeConstants() { }
    }
}
