/*
 * Base contract for a VM's stored configuration: name, subscription, optional template id,
 * connection, compute instance and custom-property text. Lifecycle is tracked through current and
 * desired state, operation status and the last-operation fields.
 */
using System;

namespace SelbeLix.WAP.VConnect.Public.Contracts.Provider
{
    /// <summary>
    /// Defines a simple virtual machine resource configuration contract.
    /// </summary>
    public interface IVMConfig
    {
        /// <summary>
        /// An int here, unlike the long Id of IResourceConfigData.
        /// </summary>
        int Id { get; set; }

        string VMName { get; set; }

        string SubscriptionId { get; set; }

        /// <summary>
        /// Nullable, so a VM config can exist without a template.
        /// </summary>
        int? VMTemplateId { get; set; }

        int ConnectionId { get; set; }

        ConnectionTypeEnum ConnectionType { get; set; }

        int ComputeInstanceId { get; set; }

        string CustomPropertiesString { get; set; }

        ResourceConfigState CurrentState { get; set; }

        ResourceConfigState DesiredState { get; set; }

        ResourceConfigOperationStatus OperationStatus { get; set; }

        long LastOperationId { get; set; }

        string LastOperationMessage { get; set; }

        string UpdatedByUser { get; set; }

        DateTime CreateTime { get; set; }

        DateTime LastConfigUpdatedTime { get; set; }

        DateTime LastOperationTime { get; set; }
    }
}
