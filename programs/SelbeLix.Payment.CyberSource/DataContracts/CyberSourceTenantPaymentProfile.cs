/*
 * Holds a tenant's payment profile for the gateway and hands out random reference numbers. Both
 * constructors stamp Created and LastUpdated with the current UTC time. The data-based constructor
 * then copies mapped members and custom properties from an ITenantPaymentProfileData, which can
 * overwrite those stamps. The shared Random sits behind a lock, so concurrent callers of
 * GenerateReferenceNumber do not race on it.
 */
using System;
using System.ComponentModel.DataAnnotations;
using SelbeLix.Infra.Operations.Common.Helpers;
using SelbeLix.Payment.Contracts.Attributes;
using SelbeLix.Payment.Contracts.Definitions;
using SelbeLix.Payment.Contracts.Interfaces;

namespace SelbeLix.Payment.CyberSource.DataContracts
{
    public class CyberSourceTenantPaymentProfile : ITenantPaymentProfile
    {
        /// <summary>
        /// A single shared instance. System.Random is not thread-safe, which is why every use goes
        /// through SyncLock.
        /// </summary>
        private static readonly Random RandomGenerator = new Random();
        // Used to make some safety amongst threads
        private static readonly object SyncLock = new object();

        public long Id { get; set; }
        public long TenantBasicProfileId { get; set; }
        public long PaymentGatewayConnectionId { get; set; }

        [Required, MaxLength(3),
        DisplayField(RenderType = RenderType.ReadOnly, IsSensitiveData = false, FieldType = FieldType.String)]
        public string CurrencyCode { get; set; }

        public long PaymentMethodId { get; set; }

        public IPaymentMethod PaymentMethod { get; set; }

        [Required, MaxLength(16),
        DisplayField(RenderType = RenderType.ReadOnly, IsSensitiveData = false, FieldType = FieldType.String)]
        public string PaymentGatewayUserProfileIdentifier { get; set; }

        [Required, MaxLength(500)]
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

        public CyberSourceTenantPaymentProfile()
        {
            Created     = DateTime.UtcNow;
            LastUpdated = DateTime.UtcNow;
        }

        /// <summary>
        /// Chains to the parameterless constructor first, so the timestamps are set before mapping.
        /// Whatever the mapper copies, and then the custom properties, land on top in that order.
        /// </summary>
        public CyberSourceTenantPaymentProfile(ITenantPaymentProfileData data) : this()
        {
            DataMapper.Map<ITenantPaymentProfileData, CyberSourceTenantPaymentProfile>(data, this);
            DataMapper.FillProperties(this, data.GetCustomProperties());
        }

        /// <summary>
        /// Generates a new random reference number.
        /// </summary>
        public static int GenerateReferenceNumber()
        {
            lock (SyncLock) // synchronize
            {
                // The upper bound is exclusive, so results run from 100000000 to 2147483646 and
                // always have nine or ten digits.
                return RandomGenerator.Next(100000000, Int32.MaxValue);
            }
        }
    }
}
