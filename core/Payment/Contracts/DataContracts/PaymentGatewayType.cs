/*
 * Describes a payment gateway by its name, the runtime Type objects of its implementation and of
 * its service, profile and payment types, and the Assembly that holds them.
 */
using System;
using System.Reflection;
using SelbeLix.Payment.Contracts.Interfaces;

namespace SelbeLix.Payment.Contracts.DataContracts
{
    public class PaymentGatewayType : IPaymentGatewayType
    {
        public string Name { get; set; }
        public Type Type { get; set; }
        public Type ImplementorServiceType { get; set; }
        public Type CustomerProfileType { get; set; }
        public Type TenantPaymentType { get; set; }
        public Type TenantPaymentProfileType { get; set; }
        public Assembly Assembly { get; set; }
    }
}
