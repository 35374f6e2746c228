/*
 * Entity Framework row recording how much of a resource credit definition has been applied to a
 * subscription and how much remains, for the span from StartDate to EndDate. Non-unique indexes on
 * subscription, credit type and both dates support lookups by those columns. CreditType is stored
 * as an enum and can also be read or written as text through CreditTypeString, and
 * ResourceCreditDefinitionId joins the row to its definition.
 */
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Contracts;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Newtonsoft.Json;

namespace SelbeLix.WAP.Billing.Persistence.Sql.Data
{
    [Table("ResourceCreditAllocations")]
    public class ResourceCreditAllocationData : IResourceCreditAllocation
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long Id { get; set; }

        [MaxLength(128)]
        [Index("IX_SubscriptionId", IsUnique = false)]
        public string SubscriptionId { get; set; }

        public long ResourceCreditDefinitionId { get; set; }

        [Index("IX_CreditType", IsUnique = false)]
        public ResourceCreditType CreditType { get; set; }

        /// <summary>
        /// The getter yields the enum member name. The setter ignores null and any text that
        /// Enum.TryParse rejects, leaving CreditType unchanged; parsing is case-sensitive and also
        /// accepts a numeric string.
        /// </summary>
        public string CreditTypeString
        {
            get
            {
                return CreditType.ToString();
            }
            set
            {
                ResourceCreditType creditType;
                if (value != null)
                {
                    if (Enum.TryParse(value, out creditType))
                    {
                        this.CreditType = creditType;
                    }
                }
            }
        }

        public decimal RemainingCredit { get; set; }

        public decimal AppliedCredit { get; set; }

        [Index("IX_StartTime", IsUnique = false)]
        public DateTime StartDate { get; set; }

        [Index("IX_EndDate", IsUnique = false)]
        public DateTime EndDate { get; set; }

        [MaxLength(200)]
        public string UpdatedBy { get; set; }

        public DateTime UpdatedTime { get; set; }

        /// <summary>
        /// Left out of JSON output, so serializing an allocation does not also serialize its
        /// definition.
        /// </summary>
        [JsonIgnore]
        [ForeignKey("ResourceCreditDefinitionId")]
        public IResourceCreditDefinition ResourceCreditDefinition { get; set; }

        public ResourceCreditAllocationData(IResourceCreditAllocation data)
        {
            DataMapper.Map<IResourceCreditAllocation, ResourceCreditAllocationData>(data, this);
        }

        public ResourceCreditAllocationData()
        {

        }
        public IResourceCreditDefinition GetResourceCreditDefinition()
        {
            return ResourceCreditDefinition;
        }
    }
}
