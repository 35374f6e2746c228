/*
 * Entity for one named metric value of a resource over a window from start to end, tied through
 * ResourceConfigId to a VMConfigData row. The value is kept as a string, and no constructor sets
 * defaults, so both times start at DateTime.MinValue.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelbeLix.WAP.VConnect.Api.Data
{
    [Table("ResourcePerformanceMetrics")]
    public class ResourcePerformanceMetricData
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }

        public int ResourceConfigId { get; set; }

        [ForeignKey("ResourceConfigId")]
        public virtual VMConfigData VMConfig { get; set; }

        public string ResourceMetricName { get; set; }

        public string MetricValue { get; set; }

        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }

        public string UpdatedByUser { get; set; }
    }
}
