namespace SelbeLix.WAP.VConnect.Public.Contracts
{
    using System.Collections.Generic;

    /// <summary>
    /// Interface for ISubscriptionConnections.
    /// </summary>
    public interface ISubscriptionConnections
    {
        /// <summary>
        /// Gets or sets Id.
        /// </summary>
        int Id { get; set; }

        /// <summary>
        /// Gets or sets ConnectionId.
        /// </summary>
        int ConnectionId { get; set; }

        /// <summary>
        /// Gets or sets ConnectionName.
        /// </summary>
        string ConnectionName { get; set; }

        /// <summary>
        /// Gets or sets the ConnectionType.
        /// </summary>
        ConnectionTypeEnum ConnectionType { get; set; }

        /// <summary>
        /// Gets or sets the ConnectionType.
        /// </summary>
        string ConnectionTypeString { get; set; }

        /// <summary>
        /// Gets or sets SubscriptionId.
        /// </summary>
        string SubscriptionId { get; set; }
    }

    /// <summary>
    /// Public interface for ISubscriptionConnectionsData.
    /// </summary>
    public interface ISubscriptionConnectionsData : ISubscriptionConnections
    {
        /// <summary>
        /// Gets or sets CustomPropertiesString.
        /// </summary>
        string CustomPropertiesString { get; set; }

        /// <summary>
        /// Whether the connection is enabled for provisioning.
        /// </summary>
        bool ConnectionEnabled { get; }

        /// <summary>
        /// Add the dictionary of custom properties.
        /// </summary>
        /// <param name="name">name of the key</param>
        /// <param name="value">value for the key</param>
        /// <param name="isencrypted">indicate if the value should be encrypted</param>
        /// <param name="protectPurpose">if value to be encrypted, a purpose should be passed</param>
        void SetCustomProperty(string name, string value, bool isencrypted = false, string protectPurpose = null);

        /// <summary>
        /// Get the custom property for the given name.
        /// </summary>
        /// <param name="name">name of the key</param>
        /// <returns>value for the key</returns>
        string GetCustomProperty(string name);

        /// <summary>
        /// Get all the custom properties.
        /// </summary>
        /// <returns>Dictionary of custom properties</returns>
        Dictionary<string, string> GetCustomProperties();
    }
}
