using System;
using SelbeLix.Infra.Operations.Common.Helpers;
using SelbeLix.Payment.Contracts.Interfaces;

namespace SelbeLix.Payment.Contracts.DataContracts
{
    /// <summary>
    /// Stored tenant payment profile linking a tenant basic profile to a gateway connection and a
    /// payment method.
    /// </summary>
    public class TenantPaymentProfile : ITenantPaymentProfile
    {
        public long Id { get; set; }

        /// <summary>
        /// The Tenant Basic Profile Id of this Tenant Payment Profile
        /// </summary>
        public long TenantBasicProfileId { get; set; }

        /// <summary>
        /// This is the Payment Gateway Connection Id
        /// </summary>
        public long PaymentGatewayConnectionId { get; set; }

        public string CurrencyCode { get; set; }

        public long PaymentMethodId { get; set; }

        /// <summary>
        /// This will be the CustomerToken for PayPal or CardToken for Authorize.NET...
        /// </summary>
        public string PaymentGatewayUserProfileIdentifier { get; set; }

        public string PaymentGatewayImplTypeName { get; set; }

        public string PaymentGatewayAssemblyPath { get; set; }

        public bool IsDefault { get; set; }

        public DateTime? Created { get; set; }

        /// <summary>
        /// Read-only, so GetFieldDefinitionsForDisplay skips it. Uses a 24-hour year-first format,
        /// with ':' taken from the current culture's time separator. Empty when Created is null.
        /// </summary>
        public string CreatedTimeString
        {
            get
            {
                if (!Created.HasValue)
                    return string.Empty;

                return Created.Value.ToString("yyyy-MM-dd HH:mm:ss");
            }
        }

        public string CreatedBy { get; set; }

        public DateTime? LastUpdated { get; set; }

        public string LastUpdatedBy { get; set; }

        public TenantPaymentProfile()
        {
        }

        /// <summary>
        /// Copies from any ITenantPaymentProfile, such as a definition object, through DataMapper.
        /// </summary>
        public TenantPaymentProfile(ITenantPaymentProfile paymentProfile)
        {
            DataMapper.Map(paymentProfile, this);
        }
    }
}
