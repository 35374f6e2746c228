/*
 * Holds one vSphere connection's settings and runtime figures, implementing IVSphereConnectionData
 * and IConnection. Networks, DVSwitches and Datastores are kept as strings, and
 * VSphereConnectionInfoOut parses Networks and DVSwitches as JSON lists. Each constructor sets the
 * defaults first and then maps from one of the two interfaces, so mapping runs on an object whose
 * defaults are already in place.
 */
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using SelbeLix.WAP.VConnect.Public.Contracts.VSphere;
using System;
using SelbeLix.Operations.Common;

namespace SelbeLix.WAP.VConnect.ApiClient.DataContracts
{
    public class VSphereConnectionInfo : IVSphereConnectionData, IConnection
    {
        public int ConnectionId { get; set; }

        public string ConnectionName { get; set; }

        public string HostServerUrl { get; set; }

        /// <summary>
        /// Read-only alias of HostServerUrl; this is the value VSphereConnectionInfoOut copies into
        /// its Url.
        /// </summary>
        public string Url { get { return HostServerUrl; } }

        public string UserName { get; set; }

        public string Password { get; set; }

        public bool IsNotDisableSSO { get; set; }

        public bool IsNotIgnoreCert { get; set; }

        public bool IsAllowManagement { get; set; }

        public LicenseInfoOut License { get; set; }

        public bool IsEnabledForProvisioning { get; set; }

        public bool IsEnabledForServiceRequests { get; set; }

        public string Datacenter { get; set; }

        public string Cluster { get; set; }

        public ConnectionTypeEnum ConnectionType { get; set; }

        public ConnectionScope Scope { get; set; }

        public string ScopeId { get; set; }

        public string Datastores { get; set; }

        public string OperationTemplatesDirectory { get; set; }

        public string Networks { get; set; }

        public ConnectionTypeEnum BackupProvider { get; set; }

        public string DVSwitches { get; set; }

        public bool IsVCenter { get; set; }

        public string CreatedByUser { get; set; }

        public DateTime CreatedTime { get; set; }

        public DateTime LastUpdatedTime { get; set; }


        /// <summary>
        /// New connections default to provisioning on, management allowed and certificate checks
        /// on.
        /// </summary>
        /// <summary>
        /// Same vCenter (address, case ignored) and datacenter.
        /// </summary>
        public bool IsDuplicateConnection(VSphereConnectionInfo other)
        {
            // Cluster, credentials and ConnectionId are not compared, so two connections to
            // different clusters of the same datacenter count as duplicates. For example, "VC01"
            // with "DC1" matches "vc01" with "dc1". Two null fields compare as equal, and a null
            // other throws.
            return string.Equals(HostServerUrl, other.HostServerUrl, StringComparison.OrdinalIgnoreCase) && string.Equals(Datacenter, other.Datacenter, StringComparison.OrdinalIgnoreCase);
        }

        public VSphereConnectionInfo()
        {
            IsEnabledForProvisioning = true;
            IsAllowManagement = true;
            IsNotIgnoreCert = true;
        }

        /// <summary>
        /// Chains to this() so provisioning, management and certificate defaults are set before
        /// DataMapper.Map runs.
        /// </summary>
        public VSphereConnectionInfo(IVSphereConnectionData hc) : this()
        {
            DataMapper.Map(hc, this);
        }

        /// <summary>
        /// After Map, passes the custom properties, read with the IsEncrypted flag and a fixed key
        /// name, to DataMapper.FillProperties.
        /// </summary>
        public VSphereConnectionInfo(IConnectionData hc) : this()
        {
            DataMapper.Map(hc, this);
            DataMapper.FillProperties(this, hc.GetCustomProperties(hc.IsEncrypted, "PlatformConnectionsProtectKey"));
        }

        #region Runtime Dynamic Info

        /// <summary>
        /// These runtime values are nullable, so they can be left unset.
        /// </summary>
        public Int32? AvailableCPUMHz { get; set; }

        public Int64? AvailableDataStoreSpaceMB { get; set; }

        public Int64? AvailableMemoryMB { get; set; }

        public String DataStoreName { get; set; }

        public Int32? LicenseId { get; set; }

        #endregion Runtime Dynamic Info
    }
}
