/*
 * Records raw resource usage for one VM configuration in RawUsages: cores, allocated and consumed
 * memory, disk size and the usage window. VMConfigId is required and is the foreign key to
 * VMConfigData.
 */
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using System;
using System.Data.SqlTypes;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelbeLix.WAP.VConnect.Api.Data
{
    [Table("RawUsages")]
    public class RawUsageData : IRawUsageData
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long Id { get; set; }

        [Required]
        public int VMConfigId { get; set; }

        [ForeignKey("VMConfigId")]
        public virtual VMConfigData VMConfig { get; set; }

        public string ComputeInstanceName { get; set; }

        public int ComputeCores { get; set; }

        public int AllocatedCPUCores { get; set; }

        public long AllocatedMemoryMB { get; set; }

        public long ConsumerMemoryMB { get; set; }

        public long DiskSizeMB { get; set; }

        public DateTime UsageStartTime { get; set; }

        public DateTime? UsageEndTime { get; set; }

        public RawUsageData()
        {
            // Both times start at SQL Server's smallest datetime. A new record's UsageEndTime
            // therefore holds that value, not null, until something assigns it.
            UsageStartTime = SqlDateTime.MinValue.Value;
            UsageEndTime = SqlDateTime.MinValue.Value;
        }

        public RawUsageData(IRawUsageData data)
            : this()
        {
            DataMapper.Map(data, this);
        }
    }
}
