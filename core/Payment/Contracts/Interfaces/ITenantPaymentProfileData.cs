/*
 * A tenant payment profile plus a custom-properties string and a GetCustomProperties method that
 * returns a string dictionary.
 */
using System.Collections.Generic;

namespace SelbeLix.Payment.Contracts.Interfaces
{
    public interface ITenantPaymentProfileData : ITenantPaymentProfile
    {
        string CustomPropertiesString { get; set; }

        Dictionary<string, string> GetCustomProperties();
    }
}
