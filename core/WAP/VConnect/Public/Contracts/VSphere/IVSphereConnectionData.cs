/*
 * A vSphere connection: host URL, credentials, datacenter, cluster and datastore names, an
 * optional license id, available capacity figures, and flags for SSO and certificate checks. It
 * redeclares several IConnection members with the same signatures, which hides the inherited ones.
 * One public member in an implementing class satisfies both declarations.
 */
namespace SelbeLix.WAP.VConnect.Public.Contracts.VSphere
{
    using System;
    using System.Xml.Serialization;
    using Provider;

    public interface IVSphereConnectionData : IConnection
    {
        int? AvailableCPUMHz { get; set; }

        long? AvailableDataStoreSpaceMB { get; set; }

        long? AvailableMemoryMB { get; set; }

        string Cluster { get; set; }

        string ConnectionName { get; set; }

        ConnectionTypeEnum ConnectionType { get; set; }

        string CreatedByUser { get; set; }

        DateTime CreatedTime { get; set; }

        string Datacenter { get; set; }

        string Datastores { get; set; }

        string DataStoreName { get; set; }

        string HostServerUrl { get; set; }

        bool IsAllowManagement { get; set; }

        bool IsEnabledForProvisioning { get; set; }

        bool IsNotDisableSSO { get; set; }
        
        bool IsNotIgnoreCert { get; set; }

        DateTime LastUpdatedTime { get; set; }

        int? LicenseId { get; set; }

        string Password { get; set; }

        string ToString();

        string UserName { get; set; }

        int ConnectionId { get; set; }
    }
}
