/*
 * Tenant-facing payment service. GetSupportedPaymentypes lists the payment types,
 * GetTenantPaymentDefinition builds the payment form for an invoice and a stored profile, and
 * OnCreateTenantPayment submits that form's values as a string dictionary.
 */
using SelbeLix.Payment.Contracts.Definitions;
using System.Collections.Generic;

namespace SelbeLix.Payment.Contracts.Interfaces
{
    public interface ITenantPaymentService
    {
        FieldDefinition GetSupportedPaymentypes();

        FormDefinition GetTenantPaymentDefinition(ICustomerInvoice customerInvoice, ICustomerProfile customerProfile, string paymentGatewayType, long paymentGatewayConnectionId, long tenantPaymentProfileId, string sessionId, string ipAddress, string initiatedBy, string initiatedBySource);

        /// <summary>
        /// Takes no invoice: only the profile id, the connection id, the submitted values and the
        /// initiator details reach it.
        /// </summary>
        IPaymentServiceResult OnCreateTenantPayment(ICustomerProfile customerProfile, string paymentGatewayType, long tenantPaymentProfileId, long paymentGatewayConnectionId, Dictionary<string, string> paramValues, string initiatedBy, string initiatedBySource);
    }
}
