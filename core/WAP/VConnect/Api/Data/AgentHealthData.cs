/*
 * Stores one agent's health record as a table row and mirrors the health status enum into a string
 * column. Setting HealthStatus also updates the string, and loading the string column parses it
 * back into the enum. The copy constructor fills every property from another health record through
 * DataMapper.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using SelbeLix.Operations.Common;

namespace SelbeLix.WAP.VConnect.Api.Data
{
    /// <summary>
    /// AgentHealthData represents the VConnect Agent Health Info saved in the VConnect Persistence Sql DB
    /// </summary>
    [Table("AgentHealths")]
    public class AgentHealthData : WAP.Common.IAgentHealthData
    {
        WAP.Common.AgentHealthStatus _healthStatus;

        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }
        /// <summary>
        /// AgentId and MachineName form one unique index, so each pair of values can appear in only
        /// one row.
        /// </summary>
        [MaxLength(128)]
        [Index("IX_AgentId_MachineName", 1, IsUnique = true)]
        public string AgentId { get; set; }
        [MaxLength(128)]
        [Index("IX_AgentId_MachineName", 2, IsUnique = true)]
        public string MachineName { get; set; }
        [MaxLength(128)]
        public string IPAddress { get; set; }
        public int Port { get; set; }
        public bool IsEnabled { get; set; }
        public string Message { get; set; }

        private string _healthStatusString;

        public WAP.Common.AgentHealthStatus HealthStatus
        {
            get { return _healthStatus; }
            // Each assignment refreshes the string column so the stored text matches the enum.
            set { _healthStatus = value; _healthStatusString = value.ToString(); }
        }

        [Column("HealthStatusString")]
        [MaxLength(50)]
        public string HealthStatusString
        {
            // Falls back to the enum's name when no string was ever set, as on a new row.
            get { return _healthStatusString ?? HealthStatus.ToString(); }
            private set
            {
                // Null or empty stored text is ignored, so the enum keeps its current value.
                if (!string.IsNullOrEmpty(value))
                {
                    HealthStatus = WAP.Common.EnumExtensions.ParseEnum<WAP.Common.AgentHealthStatus>(value);
                    _healthStatusString = value;
                }
            }
        }
        public DateTime Timestamp { get; set; }
        public DateTime LastUpdateTimestamp { get; set; }

        public AgentHealthData()
        {
        }

        public AgentHealthData(WAP.Common.IAgentHealthData data)
            : this()
        {
            DataMapper.Map<WAP.Common.IAgentHealthData, AgentHealthData>(data, this);
        }
    }
}
