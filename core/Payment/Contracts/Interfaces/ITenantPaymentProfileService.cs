/*
 * Tenant-facing profile service that lists the supported profile types as a FieldDefinition. For
 * both create and update it pairs a form-definition call with a submit call. The submit call takes
 * the form's values as a string dictionary and returns an IPaymentServiceResult.
 */
using SelbeLix.Payment.Contracts.Definitions;
using System.Collections.Generic;

namespace SelbeLix.Payment.Contracts.Interfaces
{
    public interface ITenantPaymentProfileService
    {
        FieldDefinition GetSupportedPaymentProfileTypes();


        /// <summary>
        /// Selects the gateway by both a type string and a connection id.
        /// </summary>
        FormDefinition GetTenantPaymentProfileCreateDefinition(ICustomerProfile cutomerProfile, string paymentGatewayType, long paymentGatewayConnectionId, string isoCurrencyCode, string ipAddress);

        IPaymentServiceResult OnCreateTenantPaymentProfile(ICustomerProfile customerProfile, string paymentGatewayType, long paymentGatewayConnectionId, Dictionary<string, string> paramValues);

        FormDefinition GetTenantPaymentProfileUpdateDefinition(ICustomerProfile customerProfile, string paymentGatewayType, long tenantPaymentProfileId, long paymentGatewayConnectionId, string isoCurrencyCode, string ipAddress);

        /// <summary>
        /// The update submit receives the profile object itself, whereas the update definition
        /// takes only its id.
        /// </summary>
        IPaymentServiceResult OnUpdateTenantPaymentProfile(ICustomerProfile customerProfile, ITenantPaymentProfile tenantPaymentProfile, string paymentGatewayType, long paymentGatewayConnectionId, Dictionary<string, string> paramValues);
    }
}
