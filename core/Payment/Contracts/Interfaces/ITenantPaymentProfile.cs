/*
 * Links a tenant basic profile to a gateway connection and a payment method in one currency. It
 * stores the gateway's user identifier, the implementation type name and assembly path, an
 * IsDefault flag, and audit fields.
 */
using System;

namespace SelbeLix.Payment.Contracts.Interfaces
{
    public interface ITenantPaymentProfile
    {
        long Id { get; set; }

        long TenantBasicProfileId { get; set; }

        long PaymentGatewayConnectionId { get; set; }

        string CurrencyCode { get; set; }

        long PaymentMethodId { get; set; }

        string PaymentGatewayUserProfileIdentifier { get; set; }

        String PaymentGatewayImplTypeName { get; set; }

        string PaymentGatewayAssemblyPath { get; set; }

        bool IsDefault { get; set; }

        DateTime? Created { get; set; }

        string CreatedBy { get; set; }

        DateTime? LastUpdated { get; set; }

        string LastUpdatedBy { get; set; }

    }
}
