/*
 * Carries the identity, scope and enablement flags of a platform connection in a light form for
 * listings. It is either set field by field, from an id, name and type, or copied from any
 * IConnection.
 */
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using System.Collections.Generic;

namespace SelbeLix.WAP.VConnect.DataContracts
{
    public class ConnectionBasicInfo
    {
        public int ConnectionId { get; set; }
        public string ConnectionName { get; set; }
        public ConnectionTypeEnum ConnectionType { get; set; }
        public ConnectionScope Scope { get; set; }	
        public string ScopeId { get; set; }
        public bool IsAllowManagement { get; set; }
        public bool IsEnabledForProvisioning { get; set; }
        public bool IsEnabledForServiceRequests { get; set; }     
        /// <summary>
        /// Only callers fill these: no constructor here sets Networks or BackupProvider.
        /// </summary>
        public List<VSphereNetworkInfo> Networks { get; set; }      
        public ConnectionTypeEnum BackupProvider { get; set; }

        public ConnectionBasicInfo()
        {
        }

        public ConnectionBasicInfo(int connectionId, string connectionName, ConnectionTypeEnum connectionType)
        {
            this.ConnectionId = connectionId;
            this.ConnectionName = connectionName;
            this.ConnectionType = connectionType;
        }

        /// <summary>
        /// Copies identity, type, the three enablement flags and scope from any IConnection
        /// implementation. The backup connection inputs used by VMCloudBackupConnectionBasicInfo
        /// are one such source.
        /// </summary>
        public ConnectionBasicInfo(IConnection c)
        {
            this.ConnectionId = c.ConnectionId;
            this.ConnectionName = c.ConnectionName;
            this.ConnectionType = c.ConnectionType;
            this.IsAllowManagement = c.IsAllowManagement;
            this.IsEnabledForProvisioning = c.IsEnabledForProvisioning;
            this.IsEnabledForServiceRequests = c.IsEnabledForServiceRequests;
            this.Scope = c.Scope;
            this.ScopeId = c.ScopeId;
        }
    }
}
