/*
 * Maps the processing status of one extension for a user, subscription and time: whether it was
 * processed, whether it failed and how many retries were made, with created and updated times.
 * Instances start empty or are filled from an IUsageExtensionProcessingStatus.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql.Data
{
    using System;
    using System.ComponentModel.DataAnnotations.Schema;
    using System.ComponentModel.DataAnnotations;
    using Common;
    using Common.Contracts;
    using Microsoft.WindowsAzure.Server.Management;

    [Table("UsageExtensionProcessingStatus")]
    public class UsageExtensionProcessingData : IUsageExtensionProcessingStatus
    {
        [Key]
        public long Id { get; set; }

        [Required]
        [MaxLength(128)]
        public string ExtensionId { get; set; }

        [MaxLength(400)]
        public string UserId { get; set; }

        [MaxLength(128)]
        public string SubscriptionId { get; set; }

        [Required]
        public DateTime Time { get; set; }

        public DateTime CreatedTime { get; set; }

        public DateTime UpdatedTime { get; set; }

        public bool IsProcessed { get; set; }

        public bool IsError { get; set; }

        public int RetryCount { get; set; }

        public UsageExtensionProcessingData()
        {
            this.CreatedTime = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
            this.UpdatedTime = System.Data.SqlTypes.SqlDateTime.MinValue.Value;
        }

        /// <summary>
        /// Unlike the empty constructor, this one does not first set the created and updated times
        /// to the SQL minimum. They hold whatever the mapping leaves, or DateTime's default
        /// otherwise.
        /// </summary>
        public UsageExtensionProcessingData(IUsageExtensionProcessingStatus data)
        {
            DataMapper.Map<IUsageExtensionProcessingStatus, UsageExtensionProcessingData>(data, this);
        }
    }
}
