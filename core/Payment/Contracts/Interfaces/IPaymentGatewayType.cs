/*
 * Names a gateway type and holds its assembly and the System.Type handles for its class,
 * implementor service, customer profile and tenant payment types.
 */
using System;
using System.Reflection;

namespace SelbeLix.Payment.Contracts.Interfaces
{
    public interface IPaymentGatewayType
    {
        string Name { get; set; }

        Type Type { get; set; }

        Type ImplementorServiceType { get; set; }

        Type CustomerProfileType { get; set; }

        Type TenantPaymentType { get; set; }

        Type TenantPaymentProfileType { get; set; }

        Assembly Assembly { get; set; }
        
    }
}
