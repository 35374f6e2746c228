/*
 * Extends a gateway connection with a custom-properties string and a method that returns custom
 * properties as a string-to-string dictionary.
 */
using System.Collections.Generic;

namespace SelbeLix.Payment.Contracts.Interfaces
{
    public interface IPaymentGatewayConnectionData : IPaymentGatewayConnection
    {
        string CustomPropertiesString { get; set; }

        Dictionary<string, string> GetCustomProperties();
    }
}
