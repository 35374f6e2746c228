/*
 * Entity Framework row in the SubscriptionMapper table pairing a required external subscription
 * identifier with an optional registered one; neither column is indexed or unique.
 */
using SelbeLix.WAP.Billing.Common.Contracts;
using Newtonsoft.Json;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelbeLix.WAP.Billing.Persistence.Sql.Data
{
    [Table("SubscriptionMapper")]
    public class SubscriptionMapperData : ISubscriptionMapperData
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long Id { get; set; }

        [Required]
        public string ExternalSubscriptionId { get; set; }

        public string RegisteredSubscriptionId { get; set; }

        public SubscriptionMapperData() { }

    }
}
