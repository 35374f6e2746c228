/*
 * Maps a payment transaction record to the PaymentTransactions table. Each row holds the
 * connection and tenant payment profile it used, the transaction types, the amount, the gateway's
 * response code, decision and message, the raw payload, and whether processing succeeded. There is
 * no custom properties column.
 */
using SelbeLix.Payment.Contracts.Interfaces;
using SelbeLix.Operations.Common;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;


namespace SelbeLix.Payment.Persistence.Sql.Data
{
    [Table("PaymentTransactions", Schema = "Payment")]
    public class PaymentTransactionData : IPaymentTransaction
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long Id { get; set; }
        /// <summary>
        /// Both foreign key ids are plain longs with non-unique indexes and no navigation property,
        /// so lookups by connection or profile are indexed but EF does not load the related rows.
        /// </summary>
        [Index("IX_PaymentGatewayConnectionId", IsUnique = false)]
        public long PaymentGatewayConnectionId {get; set;}
        
        [Required]
        public PaymentCommunicationType CommunicationType { get; set; }

        [Index("IX_TenantPaymentProfileId", IsUnique = false)]
        public long TenantPaymentProfileId { get; set; }

        [Required, MaxLength(50)]
        public string TransactionType { get; set; }

        [Required, MaxLength(50)]
        public string GatewayTransactionType { get; set; }

        [Required, MaxLength(50)]
        public string ReferenceNumber { get; set; }

        /// <summary>
        /// Unlike Id, this is not marked database-generated, so its value comes from the caller.
        /// </summary>
        [Required]
        public Guid TransactionUniqueId { get; set; }

        [Required]
        public decimal Amount { get; set; }
        
        [MaxLength(25)]
        public string ResponseCode { get; set; }
        
        [MaxLength(50)]
        public string ResponseDecision { get; set; }

        [MaxLength(255)]
        public string ResponseMessage { get; set; }

        /// <summary>
        /// Required without MaxLength, so the column is unbounded text.
        /// </summary>
        [Required]
        public string Payload { get; set; }

        public bool IsProcessedSuccessfully { get; set; }

        [MaxLength(255)]
        public string ProcessedMessage { get; set; }

        [Required]
        public DateTime? Created { get; set; }
        [Required, MaxLength(400)] 
        public string CreatedBy { get; set; }
        
        [Required]   
        public DateTime? LastUpdated { get; set; }
        [Required, MaxLength(400)] 
        public string LastUpdatedBy { get; set; }

        [Required, MaxLength(100)]
        public string CreatedBySource { get; set; }

        public PaymentTransactionData() { }

        public PaymentTransactionData(IPaymentTransaction data)
        {
            DataMapper.Map(data, this);
            DataMapper.GetInputProperties(data, typeof(IPaymentTransaction));
        }
    }

}
