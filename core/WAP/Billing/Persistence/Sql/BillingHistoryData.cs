/*
 * Entity for the BillingHistory table that stores a usage summary list as one JSON text column.
 * BillingHistory is excluded from the schema, and BillingHistoryJson converts it: serializing on
 * read and deserializing into it on write. That is how EF persists and reloads the object.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.DataContracts;
using Newtonsoft.Json;
using System.Data.SqlTypes;

namespace SelbeLix.WAP.Billing.Persistence.Sql
{
    [Table("BillingHistory")]
    public class BillingHistoryData : IBillingHistoryData
    {
        /// <summary>
        /// Unset times start at SqlDateTime.MinValue, the earliest value a SQL datetime column
        /// accepts, rather than DateTime.MinValue; CreatedTime takes the current UTC time.
        /// </summary>
        public BillingHistoryData()
        {
            StartTime = SqlDateTime.MinValue.Value;
            EndTime = SqlDateTime.MinValue.Value;
            CreatedTime = DateTime.UtcNow;
            UpdatedTime = SqlDateTime.MinValue.Value;
        }

        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int Id { get; set; }

        [NotMapped]
        public BillingUsageSummaryListOut BillingHistory { get; set; }

        /// <summary>
        /// Serialized again on every get, so the column always reflects the current object; null
        /// maps to null in both directions.
        /// </summary>
        [MaxLength()]
        public string BillingHistoryJson {
            get
            {
                if (BillingHistory != null)
                    return JsonConvert.SerializeObject(BillingHistory);
                else
                    return null;
            }
            set
            {
                if (value != null)
                {
                    BillingHistory = JsonConvert.DeserializeObject<BillingUsageSummaryListOut>(value);
                }
                else
                {
                    BillingHistory = null;
                }
            }
        }

        public DateTime StartTime { get; set; }

        public DateTime EndTime { get; set; }

        public DateTime CreatedTime { get; set; }

        public DateTime UpdatedTime { get; set; }
    }
}
