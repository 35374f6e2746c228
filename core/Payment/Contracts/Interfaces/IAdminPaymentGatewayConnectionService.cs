/*
 * Declares admin operations on payment gateway connections. The create-definition, create and get
 * calls take a gateway implementation's full type name, and creation returns the new connection's
 * numeric id.
 */
using System.Collections.Generic;
using SelbeLix.Payment.Contracts.Definitions;

namespace SelbeLix.Payment.Contracts.Interfaces
{
    public interface IAdminPaymentGatewayConnectionService
    {
        FieldDefinition GetSupportedGateways();
        PaymentGatewayConnectionDefinition GetPaymentGatewayCreateDefinition(string implementationTypeFullName);
        long CreatePaymentGatewayConnection(string implementationTypeFullName, Dictionary<string, string> paramValues);
        IPaymentGatewayConnectionData GetPaymentGatewayConnection(string implementationTypeFullName, long id);
    }
}
