/*
 * Holds a VSphere platform connection: its address, credentials, capacity figures, license, and
 * the scope that can tie it to one tenant subscription. Custom properties are read through
 * GetCustomProperties with the IsEncrypted flag and the key name PlatformConnectionsProtectKey.
 * That happens both when looking up one property and when copying properties in from another
 * connection. The database column for ConnectionId is named VSphereConnectionId.
 */
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using SelbeLix.WAP.VConnect.Public.Contracts.VSphere;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.SqlTypes;
using System.Linq;

namespace SelbeLix.WAP.VConnect.Api.Data
{
    [Table("VSphereConnections")]
    public class VSphereConnectionData : DataWithCustomPropertiesBase, IVSphereConnectionData, IConnection, IConnectionData
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        [Column("VSphereConnectionId")]
        public int ConnectionId { get; set; }
        public string ConnectionName { get; set; }
        public string HostServerUrl { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public bool IsNotDisableSSO { get; set; }
        public bool IsNotIgnoreCert { get; set; }
        public bool IsAllowManagement { get; set; }
        public bool IsEnabledForProvisioning { get; set; }
        public bool IsEnabledForServiceRequests { get; set; }
        public DateTime CreatedTime { get; set; }
        public DateTime LastUpdatedTime { get; set; }
        public string CreatedByUser { get; set; }
        public int? AvailableCPUMHz { get; set; }
        public long? AvailableMemoryMB { get; set; }
        public long? AvailableDataStoreSpaceMB { get; set; }
        public string Datastores { get; set; }        
        public string DataStoreName { get; set; }
        public int? LicenseId { get; set; }
        [ForeignKey(nameof(LicenseId))]
        public virtual LicenseData PrimaryLicense { get; set; }
        public string Datacenter { get; set; }       
        public string Cluster { get; set; }
        public ConnectionTypeEnum ConnectionType { get; set; }
        public ConnectionScope Scope { get; set; }  
        public string ScopeId { get; set; }
        public bool IsEncrypted { get; set; }

        public override string GetCustomProperty(string name)
        {
            // Fetches the whole property set on every call and finds the key while ignoring case,
            // so "isbase" matches "IsBase". If several keys differ only by case, the first one
            // enumerated wins. A missing name returns null.
            var props = GetCustomProperties(IsEncrypted, "PlatformConnectionsProtectKey");

            string key = props.Keys.FirstOrDefault(k => k.Equals(name, StringComparison.OrdinalIgnoreCase));
            if(key != null) {
                return props[key];
            }
            return null;
        }
        
        public VSphereConnectionData()
        {
            // Both times start at the smallest value SQL Server's datetime type accepts, since
            // DateTime.MinValue cannot be saved there.
            CreatedTime = SqlDateTime.MinValue.Value;
            LastUpdatedTime = SqlDateTime.MinValue.Value;
        }

        public VSphereConnectionData(IConnectionData data) : this()
        {
            DataMapper.Map<IConnectionData, VSphereConnectionData>(data, this);

            // After the mapping, the source connection's custom properties are also written onto
            // this object through DataMapper.FillProperties.
            DataMapper.FillProperties(this, data.GetCustomProperties(data.IsEncrypted, "PlatformConnectionsProtectKey"));
        }

        public VSphereConnectionData(IVSphereConnectionData data) : this()
        {
            DataMapper.Map<IVSphereConnectionData, VSphereConnectionData>(data, this);
        }

        public bool IsExclusiveToTenant(string tenantSubscriptionId)
        {
            // Scope is tested first, so other scopes return false without touching the argument.
            // With TenantSubscription scope, tenantSubscriptionId must not be null. The ids are
            // compared ignoring case.
            return Scope == ConnectionScope.TenantSubscription && tenantSubscriptionId.Equals(this.ScopeId, StringComparison.OrdinalIgnoreCase);
        }

        public override string ToString()
        {
            // The returned summary is wrapped in double quotes.
            return $"\"Id: {ConnectionId}, Name: {ConnectionName}, Host: {HostServerUrl}, {nameof(Datacenter)}: {Datacenter}, {nameof(Cluster)}: {Cluster} \"";
        }
    }
}
