/*
 * Maps a named usage-processing checkpoint: the last usage id reached, extra data about it, when
 * processing last ran and when usage was last seen. StateName is the key, so each name has one
 * row.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql.Data
{
    using System;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.ComponentModel.DataAnnotations;
    using Common;
    using Common.Contracts;
    using Microsoft.WindowsAzure.Server.Management;

    [Table("UsageProcessingStates")]
    public class UsageProcessingStateData : IState
    {
        [Key]
        public string StateName { get; set; }

        public long LastUsageId { get; set; }

        public string LastUsageIdData { get; set; }

        public DateTime LastProcessedTime { get; set; }

        public DateTime? LastSeenTime { get; set; }

        public UsageProcessingStateData()
        {
            // LastProcessedTime begins at the earliest SQL Server datetime value before any
            // mapping.
            this.LastProcessedTime = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
        }

        public UsageProcessingStateData(IState state)
            :this()
        {
            DataMapper.Map<IState, UsageProcessingStateData>(state, this);
        }
    }
}
