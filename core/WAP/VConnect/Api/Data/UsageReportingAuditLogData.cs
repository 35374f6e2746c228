/*
 * Records one usage-reporting attempt per row in UsageReportingAuditLog: the subscription, the
 * time the usage was for, its type, a message of up to 5000 characters, and whether it succeeded.
 * SubscriptionId is required and has a non-unique index.
 */
using SelbeLix.Operations.Common;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelbeLix.WAP.VConnect.Api.Data
{
    [Table("UsageReportingAuditLog")]
    public class UsageReportingAuditLogData
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long Id { get; set; }
        [MaxLength(128), Required, Index("IX_SubscriptionId", IsUnique = false)]
        public string SubscriptionId { get; set; }

        [Required]
        public DateTime UsageForTime { get; set; }

        [MaxLength(128)]
        public string UsageType { get; set; }

        [MaxLength(5000)]
        public string Message { get; set; }

        public bool IsSuccess { get; set; }

        public DateTime Timestamp { get; set; }
    }
}
