/*
 * Entity Framework entity classes for agent commands, component heartbeats, agents and agent logs,
 * each mapped to its own table. Every class has a parameterless constructor that seeds timestamps,
 * and a copy constructor that chains to it and then passes the incoming interface object and the
 * new entity to DataMapper.Map, so mapped values are written over the seeded defaults. AgentData
 * and AgentLogData expose their enum properties through string twins whose setters parse text back
 * into the enum.
 */
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Agent;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.SqlTypes;

namespace SelbeLix.WAP.Billing.Persistence.Sql.Data.Agent
{
    [Table("AgentCommands")]
    public class AgentCommandData : IAgentCommandData
    {
        public AgentCommandData()
        {
            CreatedTime = DateTime.UtcNow;
            // SqlDateTime.MinValue rather than DateTime.MinValue keeps this placeholder inside the
            // range a SQL Server datetime column accepts, since DateTime.MinValue lies below it.
            CompletedTime = SqlDateTime.MinValue.Value;
        }

        public AgentCommandData(IAgentCommandData data)
            : this()
        {
            DataMapper.Map(data, this);
        }

        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long Id { get; set; }
        public string Name { get; set; }
        public string ParametersJson { get; set; }
        public string Type { get; set; }
        public string AgentComputerName { get; set; }
        public CommandStatusEnum Status { get; set; }
        public string Result { get; set; }
        public DateTime CreatedTime { get; set; }
        public DateTime CompletedTime { get; set; }
    }

    [Table("AgentHeartbeats")]
    public class AgentComponentHeartbeatData : IAgentComponentHeartbeatData
    {
        public AgentComponentHeartbeatData()
        {
            Timestamp = DateTime.UtcNow;
        }

        public AgentComponentHeartbeatData(IAgentComponentHeartbeatData data)
            : this()
        {
            DataMapper.Map(data, this);
        }

        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long Id { get; set; }

        [Required]
        [MaxLength(128)]
        [Index("IX_ComputerNameComponentId", IsUnique = true, Order = 1)]
        public string ComputerName { get; set; }

        [Required]
        [MaxLength(128)]
        [Index("IX_ComputerNameComponentId", IsUnique = true, Order = 2)]
        public string ComponentId { get; set; }

        public DateTime Timestamp { get; set; }

        public bool IsMaster { get; set; }

        public string Message { get; set; }
    }

    [Table("Agents")]
    public class AgentData : IAgentData
    {
        public AgentData()
        {
            LastUpdatedTime = DateTime.UtcNow;
        }

        public AgentData(IAgentData data)
            : this()
        {
            DataMapper.Map(data, this);

            // Runs after mapping, so a type supplied by the source wins and only a null or empty
            // result falls back to the default below.
            if (string.IsNullOrEmpty(this.AgentType))
            {
                // Only 1 agent type supported in Agents table
                this.AgentType = "BillingAgentService";
            }
        }

        /// <summary>
        /// ComputerName is the primary key, so each computer has at most one agent row.
        /// </summary>
        [Key]
        public string ComputerName { get; set; }
        public string IpAddress { get; set; }
        public AgentStatusEnum Status { get; set; }
        public string StatusString
        {
            get
            {
                return this.Status.ToString();
            }
            set
            {
                // Null or empty input is ignored and Status keeps its current value; any other
                // text that the case-sensitive Enum.TryParse rejects becomes Unknown rather than
                // throwing.
                if (!string.IsNullOrEmpty(value))
                {
                    AgentStatusEnum status;
                    Status = Enum.TryParse(value, out status) ? (AgentStatusEnum)status : AgentStatusEnum.Unknown;
                }
            }
        }
        public int AgentVersion { get; set; }
        public DateTime LastUpdatedTime { get; set; }
        public string AgentType { get; set; }
    }

    [Table("AgentLogs")]
    public class AgentLogData : IAgentLogData
    {
        public AgentLogData()
        {
            Timestamp = DateTime.UtcNow;
        }

        public AgentLogData(IAgentLogData data)
            : this()
        {
            DataMapper.Map(data, this);
        }

        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long Id { get; set; }
        public string ComputerName { get; set; }
        public string ComponentId { get; set; }
        public DateTime Timestamp { get; set; }
        public string Message { get; set; }
        public LogLevel LogLevel { get; set; }
        public string LogLevelString
        {
            get
            {
                return this.LogLevel.ToString();
            }
            set
            {
                // Same parsing rule as AgentData.StatusString, except that text which fails to
                // parse falls back to Info; null or empty leaves LogLevel unchanged.
                if (!string.IsNullOrEmpty(value))
                {
                    LogLevel actionType;
                    LogLevel = Enum.TryParse(value, out actionType) ? (LogLevel)actionType : LogLevel.Info;
                }
            }
        }
    }
}
