/*
 * A tenant payment plus a custom-properties string and a GetCustomProperties method that returns a
 * dictionary.
 */
using System.Collections.Generic;

namespace SelbeLix.Payment.Contracts.Interfaces
{
    public interface ITenantPaymentData : ITenantPayment
    {
        string CustomPropertiesString { get; set; }

        Dictionary<string, string> GetCustomProperties();
    }
}
