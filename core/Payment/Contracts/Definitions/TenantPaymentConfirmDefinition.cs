/*
 * Carries a tenant payment's values plus a list of FieldDefinitions for display. The data
 * constructor copies values from an ITenantPaymentData object through DataMapper. The
 * parameterless constructor leaves every property at its default, with FieldDefinitions null.
 */
using System;
using System.Collections.Generic;
using SelbeLix.Infra.Operations.Common.Helpers;
using SelbeLix.Payment.Contracts.Interfaces;

namespace SelbeLix.Payment.Contracts.Definitions
{
    public class TenantPaymentConfirmDefinition : ITenantPayment
    {
        public List<FieldDefinition> FieldDefinitions { get; set; }

        public long Id { get; set; }

        public long TenantPaymentProfileId { get; set; }

        public decimal Amount { get; set; }

        public string PaymentGatewayImplTypeName { get; set; }

        public string PaymentGatewayAssemblyPath { get; set; }

        public DateTime? Created { get; set; }

        public string CreatedBy { get; set; }

        public string CreatedSource { get; set; }

    public TenantPaymentConfirmDefinition()
    {
    }

        public TenantPaymentConfirmDefinition(ITenantPaymentData data)
        {
            DataMapper.Map(data, this);
            data.GetCustomProperties();
        }
    }
}
