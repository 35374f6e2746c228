/*
 * Pairs a tenant's basic billing profile with its payment profile from the payment contracts.
 */
using SelbeLix.Payment.Contracts.DataContracts;

namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    using SelbeLix.Payment.Contracts.DataContracts;

    public class TenantFullProfile
    {
        public TenantBasicProfile BasicProfile { get; set; }

        public TenantPaymentProfile PaymentProfile { get; set; }
    }
}
