/*
 * Maps a tenant payment to the TenantPayments table: the amount, the tenant payment profile it
 * belongs to, the gateway implementation type and assembly path, creation audit fields, and the
 * inherited JSON custom properties. Unlike profiles and connections, it has no LastUpdated
 * columns.
 */
using SelbeLix.Payment.Contracts.Interfaces;
using SelbeLix.Operations.Common;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;


namespace SelbeLix.Payment.Persistence.Sql.Data
{
    [Table("TenantPayments", Schema = "Payment")]
    public class TenantPaymentData : DataWithCustomPropertiesBase, ITenantPaymentData
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long Id { get; set; }

        public long TenantPaymentProfileId {get; set;}

        /// <summary>
        /// TenantPaymentProfileId is the foreign key for this virtual navigation, which EF can load
        /// lazily.
        /// </summary>
        [ForeignKey("TenantPaymentProfileId")]
        public virtual TenantPaymentProfileData TenantPaymentProfile { get; set; }



        [Required]
        public decimal Amount { get; set; }

        [Required, MaxLength(500)]
        public string PaymentGatewayImplTypeName { get; set; }

        [Required, MaxLength(1000)]
        public string PaymentGatewayAssemblyPath { get; set; }

        [Required]        
        public DateTime? Created { get; set; }

        [Required, MaxLength(400)]
        public string CreatedBy { get; set; }
        
        [Required, MaxLength(25)]
        public string CreatedSource { get; set; }


        public TenantPaymentData() : base() { }

        /// <summary>
        /// From the contract type, extra input properties for ITenantPayment go into the custom
        /// properties JSON; the data-interface overload below only maps.
        /// </summary>
        public TenantPaymentData(ITenantPayment data)
        {
            DataMapper.Map(data, this);
            var jsonParams = DataMapper.GetInputProperties(data, typeof(ITenantPayment));
            CustomPropertiesString = jsonParams.ToString();

        }

        public TenantPaymentData(ITenantPaymentData data)
        {
            DataMapper.Map(data, this);
        }
    }
}
