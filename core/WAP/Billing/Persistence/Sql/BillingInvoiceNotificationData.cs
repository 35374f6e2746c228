/*
 * Entity for the BillingInvoiceNotifications table that records a named notification against an
 * invoice together with its creation time. InvoiceId is required, and the Invoice navigation is
 * skipped in JSON.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Newtonsoft.Json;
using SelbeLix.WAP.Billing.Common.DataContracts;

namespace SelbeLix.WAP.Billing.Persistence.Sql
{
    [Table("BillingInvoiceNotifications")]
    public class BillingInvoiceNotificationData
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long Id { get; set; }
        public long InvoiceId { get; set; }
        public string NotificationName { get; set; }
        public DateTime CreatedTime { get; set; }

        [JsonIgnore]
        [ForeignKey("InvoiceId")]
        public virtual BillingInvoiceData Invoice { get; set; }
    }
}
