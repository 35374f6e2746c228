using System.Collections.Generic;

namespace SelbeLix.WAP.VConnect.Public.Contracts.Provider
{
    /// <summary>
    /// Connection with its stored custom properties.
    /// </summary>
    public interface IConnectionData : IConnection
    {
        /// <summary>
        /// Serialized custom properties; read through GetCustomProperties.
        /// </summary>
        string CustomPropertiesString { get; set; }

        /// <summary>
        /// The flag and purpose tell the reader whether and how values are protected; they should
        /// match how they were written.
        /// </summary>
        Dictionary<string, string> GetCustomProperties(bool isEncrypted, string protectPurpose = null);

        bool IsEncrypted { get; set; }

        /// <summary>
        /// Returns true if the connection is a tenant specific one, false if its a shared resource across tenants.
        /// </summary>
        /// <example>
        /// If a connection is tied to a specific subscription id, this method will retun false if the subscription id does not match.
        /// </example>
        /// <param name="tenantSubscriptionId">The subscription id of the tenant.</param>
        /// <returns></returns>
        bool IsExclusiveToTenant(string tenantSubscriptionId);
    }
}
