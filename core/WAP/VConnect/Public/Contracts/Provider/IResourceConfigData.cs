/*
 * Contract for a stored resource configuration: its identity, the subscription, connection and
 * resource group it belongs to, and its lifecycle tracking. CurrentState and DesiredState are
 * separate ResourceConfigState values. OperationStatus and the LastOperation fields record the
 * work on the config. Custom properties are kept as text in CustomPropertiesString and read per
 * name or as a dictionary. The dictionary getter and the setter take an encryption flag and a
 * protect purpose.
 */
namespace SelbeLix.WAP.VConnect.Public.Contracts.Provider
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Defines a simple virtual machine resource configuration contract.
    /// </summary>
    public interface IResourceConfigData
    {
        long Id { get; set; }

        string ResourceName { get; set; }

        ResourceConfigType ResourceType { get; set; }

        string SubscriptionId { get; set; }

        int ConnectionId { get; set; }

        ConnectionTypeEnum ConnectionType { get; set; }

        long ResourceGroupId { get; set; }

        string CustomPropertiesString { get; set; }

        ResourceConfigState CurrentState { get; set; }

        /// <summary>
        /// A separate property from CurrentState, so the two can differ; for example, DesiredState
        /// Deleted while CurrentState is still Created.
        /// </summary>
        ResourceConfigState DesiredState { get; set; }

        ResourceConfigOperationStatus OperationStatus { get; set; }

        long LastOperationId { get; set; }

        string LastOperationMessage { get; set; }

        string UpdatedByUser { get; set; }

        DateTime CreateTime { get; set; }

        DateTime LastConfigUpdatedTime { get; set; }

        DateTime LastOperationTime { get; set; }

        byte[] RowVersion { get; set; }

        string GetCustomProperty(string name);

        void SetCustomProperty(string name, string value, bool isEncrypted = false, string protectPurpose = null);

        Dictionary<string, string> GetCustomProperties(bool isEncrypted, string protectPurpose = null);
    }
}
