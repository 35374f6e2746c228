/*
 * Entity Framework row logging one application of resource credit: the subscription, definition
 * and allocation it touched, the credit type as plain text, the credit balance before and after,
 * and who made the change and when. Only SubscriptionId is indexed, and the allocation navigation
 * is left out of JSON output.
 */
using SelbeLix.WAP.Billing.Common.Contracts;
using Newtonsoft.Json;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelbeLix.WAP.Billing.Persistence.Sql.Data
{
    [Table("ResourceCreditOperations")]
    public class ResourceCreditOperationData : IResourceCreditOperation
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long Id { get; set; }

        [MaxLength(128)]
        [Index("IX_SubscriptionId")]
        public string SubscriptionId { get; set; }

        public long ResourceCreditDefinitionId { get; set; }

        public long ResourceCreditAllocationId { get; set; }
        
        public string CreditTypeString { get; set; }

        public decimal BeforeApplyCredit { get; set; }

        public decimal AfterApplyCredit { get; set; }

        public DateTime UpdatedTime { get; set; }

        public string UpdatedBy { get; set; }

        [JsonIgnore]
        [ForeignKey("ResourceCreditAllocationId")]
        public IResourceCreditAllocation ResourceCreditAllocation { get; set; }
    }
}
