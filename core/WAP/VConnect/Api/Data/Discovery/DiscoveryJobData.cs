using SelbeLix.WAP.VConnect.Public.Contracts.Discovery;
using SelbeLix.Operations.Common;
using System.Data.SqlTypes;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Collections.Generic;
using System;
using SelbeLix.WAP.VConnect.DataContracts.ResourceTemplates;

namespace SelbeLix.WAP.VConnect.Api.Data.Discovery
{
    /// <summary>
    /// One row per discovery run, owning its discovered resources through DiscoveryJobId.
    /// </summary>
    [Table("DiscoveryJobs")]
    public class DiscoveryJobData : IDiscoveryJobData
    {
        /// <summary>
        /// Gets or sets the Id
        /// </summary>
        /// <value>
        /// The Id
        /// </value>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long Id { get; set; }

        /// <summary>
        /// The created date of the job record.
        /// </summary>
        public DateTime CreatedDate { get; set; }

        /// <summary>
        /// The start date of the discovery.
        /// </summary>
        public DateTime? StartDate { get; set; }

        /// <summary>
        /// The completed date of the discovery.
        /// </summary>
        public DateTime? CompletedDate { get; set; }

        /// <summary>
        /// Up to 512 characters naming who submitted the job.
        /// </summary>
        [MaxLength(512)]
        public string SubmittedByUser { get; set; }

        /// <summary>
        /// The DiscoveryJobDeploymentId.
        /// </summary>
        public long? DiscoveryJobDeploymentId { get; set; }

        /// <summary>
        /// Message when exception happened.
        /// </summary>
        public string Messages { get; set; }
        
        /// <summary>
        /// Serialized list of DiscoveryJobConfig; use SetDiscoveryJobConfigs and
        /// GetDiscoveryJobConfigs instead of editing it directly.
        /// </summary>
        public string ConfigJson { get; set; }

        /// <summary>
        /// Navigation Property - DiscoveredResources
        /// </summary>
        public virtual ICollection<DiscoveredResourceData> DiscoveredResources { get; set; }

        /// <summary>
        /// CreatedDate starts at SqlDateTime.MinValue so an unset date fits a SQL datetime column.
        /// </summary>
        public DiscoveryJobData()
        {
            SqlDateTime minValue = SqlDateTime.MinValue;
            this.CreatedDate = minValue.Value;
        }

        public DiscoveryJobData(IDiscoveryJobData data): this()
        {
            DataMapper.Map(data, this);
        }
        
        public void SetDiscoveryJobConfigs(IEnumerable<DiscoveryJobConfig> configs)
        {
            // A null list stores null, while an empty list stores its JSON form, so the two stay
            // distinct in the column.
            this.ConfigJson = configs != null ? configs.SerializeJson() : null;
        }

        public IEnumerable<DiscoveryJobConfig> GetDiscoveryJobConfigs()
        {
            // A null column reads back as an empty list, so callers can enumerate without a null
            // check.
            return this.ConfigJson == null ? new List<DiscoveryJobConfig>() : this.ConfigJson.DeserializeJson<List<DiscoveryJobConfig>>();
        }
    }
}
