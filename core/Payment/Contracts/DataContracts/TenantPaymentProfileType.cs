/*
 * Pairs a profile type name with its runtime Type and defining Assembly.
 */
using System;
using System.Reflection;

namespace SelbeLix.Payment.Contracts.DataContracts
{
    public class TenantPaymentProfileType
    {
        public string Name { get; set; }
        public Type Type { get; set; }
        public Assembly Assembly { get; set; }
    }
}
