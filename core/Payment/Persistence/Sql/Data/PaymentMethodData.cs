/*
 * Maps the base payment method record to the PaymentMethods table: a masked account number, a
 * disabled flag and audit fields. Subclasses such as CreditCardPaymentMethodData add their own
 * tables keyed by the same Id.
 */
using SelbeLix.Operations.Common;
using SelbeLix.Payment.Contracts.Interfaces;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;


namespace SelbeLix.Payment.Persistence.Sql.Data
{
    [Table("PaymentMethods", Schema = "Payment")]
    public class PaymentMethodData : IPaymentMethod
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long Id { get; set; }
        
        /// <summary>
        /// The non-unique index lets many methods share one mask while keeping lookups by mask
        /// indexed.
        /// </summary>
        [Index("IX_AccountNumberMask", IsUnique = false)]
        [Required, MaxLength(20)]
        public string AccountNumberMask { get; set; }
        public bool IsDisabled { get; set; }

        [Required, MaxLength(400)]
        public string CreatedBy { get; set; }

        [Required]
        public DateTime? Created {get; set;}
        
        [Required, MaxLength(400)]
        public string LastUpdatedBy { get; set; }

        [Required]
        public DateTime? LastUpdated { get; set; }

        public PaymentMethodData() { }

        public PaymentMethodData(IPaymentMethod data)
        {
            DataMapper.Map(data, this);
        }
    }
}
