/*
 * Mutable record of a payment made against a tenant payment profile, with its amount, the gateway
 * implementation's type name and assembly path, and nullable creation audit fields.
 */
using System;
using SelbeLix.Payment.Contracts.Interfaces;

namespace SelbeLix.Payment.Contracts.DataContracts
{
    public class TenantPayment : ITenantPayment
    {
        public long Id { get; set; }

        public long TenantPaymentProfileId { get; set; }

        public decimal Amount { get; set; }

        public string PaymentGatewayImplTypeName { get; set; }

        public string PaymentGatewayAssemblyPath { get; set; }

        public DateTime? Created { get; set; }

        public string CreatedBy { get; set; }

        public string CreatedSource { get; set; }
    }
}
