namespace SelbeLix.WAP.VConnect.Public.Contracts.Provider
{
    using System;

    /// <summary>
    /// Defines the contract for connections.
    /// </summary>
    /// <remarks>
    /// This represents the connections, i.e. any attempt to communicate with any entity in any cloud or platform.
    /// Example connections supported by the platform connectors (that uses this API).
    /// 1) AWS
    /// 2) Azure/Azure RM
    /// 3) WAP-IaaS (WAP Portal)
    /// 5) WAP PaaS (using an API connection)
    /// 6) vSphere
    /// </remarks>
    public interface IConnection
    {
        /// <summary>
        /// Connection to one cloud or platform, with flags that control what may be done through
        /// it.
        /// </summary>
        int ConnectionId { get; set; }

        string ConnectionName { get; set; }

        ConnectionTypeEnum ConnectionType { get; set; }

        ConnectionScope Scope { get; set; }

        /// <summary>
        /// Identifies the tenant when Scope is TenantSubscription.
        /// </summary>
        string ScopeId { get; set; }

        /// <summary>
        /// Whether resources on this connection may be managed, not only discovered.
        /// </summary>
        bool IsAllowManagement { get; set; }

        bool IsEnabledForProvisioning { get; set; }

        bool IsEnabledForServiceRequests { get; set; }

        string CreatedByUser { get; set; }

        DateTime CreatedTime { get; set; }

        DateTime LastUpdatedTime { get; set; }

        /// <summary>
        /// Redeclared so implementers supply their own text form.
        /// </summary>
        string ToString();
    }
}
