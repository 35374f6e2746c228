/*
 * Maps a tenant's payment profile to the TenantPaymentProfiles table. It links a tenant basic
 * profile to one payment gateway connection and one payment method, and holds a currency code, the
 * gateway's own user profile identifier, the implementation type and assembly path, a default flag
 * and audit fields.
 */
using SelbeLix.Payment.Contracts.Interfaces;
using SelbeLix.Operations.Common;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;


namespace SelbeLix.Payment.Persistence.Sql.Data
{
    [Table("TenantPaymentProfiles", Schema = "Payment")]
    public class TenantPaymentProfileData : DataWithCustomPropertiesBase, ITenantPaymentProfileData
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long Id { get; set; }

        /// <summary>
        /// Order 1 of the unique composite index whose second column is PaymentMethodId, so one
        /// basic profile can hold a given payment method only once: the pair (5, 12) may exist
        /// once, while (5, 13) is still allowed.
        /// </summary>
        [Index("IX_TenantProfileId_PaymentMethodId", 1, IsUnique = true)]
        public long TenantBasicProfileId {get; set;}


        public long PaymentGatewayConnectionId {get; set;}

        [ForeignKey("PaymentGatewayConnectionId")]
        public virtual PaymentGatewayConnectionData PaymentGatewayConnection { get; set; }
        
        [Required, MaxLength(3)]
        public string CurrencyCode { get; set; }
        
        [Index("IX_TenantProfileId_PaymentMethodId", 2, IsUnique = true)]
        public long PaymentMethodId {get; set;}

        [ForeignKey("PaymentMethodId")]
        public virtual PaymentMethodData PaymentMethod { get; set; }
        
        /// <summary>
        /// Unique across all profiles, so no two profiles can share a gateway user profile
        /// identifier.
        /// </summary>
        [Required, MaxLength(1000)]
        [Index("IX_PaymentGatewayUserProfileIdentifier", IsUnique = true)]
        public string PaymentGatewayUserProfileIdentifier { get; set; }
        [Required, MaxLength(1000)]
        public string PaymentGatewayImplTypeName { get; set; }

        [Required, MaxLength(1000)]
        public string PaymentGatewayAssemblyPath { get; set; }

        public bool IsDefault { get; set; }

        [Required]
        public DateTime? Created { get; set; }
        [Required, MaxLength(400)]
        public string CreatedBy { get; set; }
        
        [Required]
        public DateTime? LastUpdated { get; set; }
        [Required, MaxLength(400)]
        public string LastUpdatedBy { get; set; }

        /// <summary>
        /// Only the parameterless constructor stamps Created and LastUpdated with the current UTC
        /// time; the other constructors do not call it.
        /// </summary>
        public TenantPaymentProfileData() 
        {
            Created = DateTime.UtcNow;
            LastUpdated = DateTime.UtcNow;
        }

        public TenantPaymentProfileData(ITenantPaymentProfile data)
        {
            DataMapper.Map(data, this);
            var jsonParams = DataMapper.GetInputProperties(data, typeof(ITenantPaymentProfile));
            CustomPropertiesString = jsonParams.ToString();

        }

        public TenantPaymentProfileData(ITenantPaymentProfileData data)
        {
            DataMapper.Map(data, this);
        }
    }

}
