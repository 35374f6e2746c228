/*
 * Holds one agent command record, with defaults for new commands and a copy constructor that fills
 * the fields from any IAgentCommandData through DataMapper after those defaults are set.
 */
using System;

namespace SelbeLix.WAP.Billing.Common.Agent
{
    public class AgentCommandInfo : IAgentCommandData
    {
        public AgentCommandInfo()
        {
            CreatedTime = DateTime.UtcNow;
            // Uses SQL Server's smallest datetime rather than DateTime.MinValue, which a SQL
            // datetime column cannot store, as the initial completion time.
            CompletedTime = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
        }

        public AgentCommandInfo(IAgentCommandData data) : this()
        {
            DataMapper.Map(data, this);
        }

        public long Id { get; set; }

        public string Name { get; set; }

        public string Type { get; set; }

        public string ParametersJson { get; set; }

        public string AgentComputerName { get; set; }

        public CommandStatusEnum Status { get; set; }

        public string Result { get; set; }

        public DateTime CreatedTime { get; set; }

        public DateTime CompletedTime { get; set; }
    }
}
