/*
 * Records a payment against a tenant payment profile: its amount, the gateway implementation type
 * name and assembly path, and creation audit fields that include a source.
 */
using System;

namespace SelbeLix.Payment.Contracts.Interfaces
{
    public interface ITenantPayment
    {
        long Id { get; set; }

        long TenantPaymentProfileId { get; set; }

        decimal Amount { get; set; }

        String PaymentGatewayImplTypeName { get; set; }

        String PaymentGatewayAssemblyPath { get; set; }

        DateTime? Created { get; set; }

        string CreatedBy { get; set; }

        string CreatedSource { get; set; }
    }
}
