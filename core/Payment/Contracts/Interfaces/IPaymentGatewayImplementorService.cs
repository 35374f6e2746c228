/*
 * Contract a gateway implementation fulfils, in three pairs. Each Get...Definition call returns a
 * FormDefinition for creating a profile, creating a payment or updating a profile. The matching
 * call takes the submitted values as a string dictionary and returns an IPaymentServiceResult.
 * Every method receives the connection data and the customer profile.
 */
using SelbeLix.Payment.Contracts.Definitions;
using System.Collections.Generic;

namespace SelbeLix.Payment.Contracts.Interfaces
{
    public interface IPaymentGatewayImplementorService
    {
        FormDefinition GetPaymentProfileCreateDefinition(IPaymentGatewayConnectionData connectionData, ICustomerProfile customerProfile, string isoCurrencyCode, string ipAddress);

        IPaymentServiceResult CreatePaymentProfile(IPaymentGatewayConnectionData connectionData, ICustomerProfile profile, Dictionary<string, string> paramValues);

        /// <summary>
        /// Unlike the profile forms, this one also takes the invoice, an existing tenant payment
        /// profile, and the session, IP and initiator details.
        /// </summary>
        FormDefinition GetPaymentCreateDefinition(ICustomerInvoice customerInvoice, IPaymentGatewayConnectionData connectionData, ICustomerProfile customerProfile, ITenantPaymentProfileData tenantPaymentProfileData, string sessionId, string ipAddress, string initiatedBy, string initiatedBySource);

        /// <summary>
        /// Identifies the profile only by tenantPaymentProfileId, while the definition step
        /// received the full profile data.
        /// </summary>
        IPaymentServiceResult CreatePayment(IPaymentGatewayConnectionData connectionData, ICustomerProfile profile, long tenantPaymentProfileId, Dictionary<string, string> paramValues, string initiatedBy, string initiatedBySource);

        /// <summary>
        /// Update methods receive the stored ITenantPaymentProfileData, which the create methods
        /// lack.
        /// </summary>
        FormDefinition GetPaymentProfileUpdateDefinition(IPaymentGatewayConnectionData connectionData, ICustomerProfile customerProfile, ITenantPaymentProfileData tenantPaymentProfileData, string isoCurrencyCode);

        IPaymentServiceResult UpdatePaymentProfile(IPaymentGatewayConnectionData connectionData, ICustomerProfile profile, ITenantPaymentProfileData tenantPaymentProfileData, Dictionary<string, string> paramValues);
    }
}
