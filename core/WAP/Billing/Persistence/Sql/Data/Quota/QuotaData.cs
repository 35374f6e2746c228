/*
 * Maps one row of the Quota table, holding a named quota whose settings are kept as a single JSON
 * string rather than as separate columns.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql.Data.Quota
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    using SelbeLix.WAP.Billing.Common.Contracts;
    using SelbeLix.WAP.Billing.Common.DataContracts;

    using Newtonsoft.Json;

    [Table("Quota")]
    public class QuotaData : IQuotaData
    {
 
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int QuotaId { get; set; }
        [MaxLength(128)]
        public string Name { get; set; }
        [MaxLength]
        public string SettingsJson { get; set; }

        public QuotaData()
        {
        }

        public QuotaData(string name, BillingQuotaSettings billingQuotaSetting)
        {
            Name = name;
            // Settings are serialized with Newtonsoft.Json defaults, so readers must deserialize
            // SettingsJson back into BillingQuotaSettings; a null argument is stored as the text
            // null.
            SettingsJson = JsonConvert.SerializeObject(billingQuotaSetting);
        }
    }
}
