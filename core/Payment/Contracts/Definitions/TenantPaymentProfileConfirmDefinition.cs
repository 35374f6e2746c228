/*
 * Holds a tenant payment profile's values together with FieldDefinitions for a form. It can be
 * filled from stored profile data through DataMapper. It can also be built from a gateway type:
 * the field list then comes from that type's DisplayFieldAttribute properties, and the type's full
 * name and assembly path are recorded.
 */
using System;
using System.Collections.Generic;
using SelbeLix.Infra.Operations.Common.Helpers;
using SelbeLix.Payment.Contracts.Interfaces;

namespace SelbeLix.Payment.Contracts.Definitions
{
    public class TenantPaymentProfileConfirmDefinition : ITenantPaymentProfile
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

        public TenantPaymentProfileConfirmDefinition()
        {
        }

        public TenantPaymentProfileConfirmDefinition(ITenantPaymentProfileData data)
        {
            DataMapper.Map(data, this);
        }

        /// <summary>
        /// No instance is passed to GetFieldDefinitionsForDisplay, so every DefaultValue is empty,
        /// and the profile's other properties keep their defaults, such as Id 0.
        /// </summary>
        public TenantPaymentProfileConfirmDefinition(Type type, string assemblyPath)
        {
            FieldDefinitions = FieldDefinition.GetFieldDefinitionsForDisplay(type);
            PaymentGatewayImplTypeName = type.FullName;
            PaymentGatewayAssemblyPath = assemblyPath;
        }
    }
}
