using System;
using System.Collections.Generic;
using SelbeLix.Infra.Operations.Common.Helpers;
using SelbeLix.Payment.Contracts.DataContracts;
using SelbeLix.Payment.Contracts.Interfaces;

namespace SelbeLix.Payment.Contracts.Definitions
{
    /// <summary>
    /// Tenant payment profile model that carries the PaymentMethod object alongside
    /// PaymentMethodId, unlike the confirm definition.
    /// </summary>
    public class TenantPaymentProfileDefinition : ITenantPaymentProfile
    {
        public List<FieldDefinition> FieldDefinitions { get; set; }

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

        public PaymentMethod PaymentMethod { get; set; }
        /// <summary>
        /// This will be the CustomerToken for PayPal or CardToken for Authorize.NET...
        /// </summary>
        public string PaymentGatewayUserProfileIdentifier { get; set; }

        public string PaymentGatewayImplTypeName { get; set; }

        public string PaymentGatewayAssemblyPath { get; set; }

        public bool IsDefault { get; set; }

        public DateTime? Created { get; set; }

        public string CreatedBy { get; set; }

        public DateTime? LastUpdated { get; set; }

        public string LastUpdatedBy { get; set; }

        public TenantPaymentProfileDefinition()
        {
        }

        /// <summary>
        /// Copies stored profile data through DataMapper. No constructor here builds
        /// FieldDefinitions from a gateway type.
        /// </summary>
        public TenantPaymentProfileDefinition(ITenantPaymentProfileData data)
        {
            DataMapper.Map(data, this);
            data.GetCustomProperties();
        }
    }
}
