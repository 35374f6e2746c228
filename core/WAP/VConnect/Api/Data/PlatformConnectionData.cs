/*
 * Persists a platform connection in PlatformConnections. It holds the connection type and scope as
 * enums with string views, flags for management, provisioning and service requests, and custom
 * properties inherited from DataWithCustomPropertiesBase. When built from an IConnection, it
 * collects the input properties, protects them with DataProtector under the
 * PlatformConnectionsProtectKey name and marks the row encrypted. GetCustomProperty then reads
 * them back through the base class, using that same name and the IsEncrypted flag.
 */
using SelbeLix.Operations.Common;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.ComponentModel.DataAnnotations.Schema;

namespace SelbeLix.WAP.VConnect.Api.Data
{
    [Table("PlatformConnections")]
    public class PlatformConnectionData : DataWithCustomPropertiesBase, IConnectionData
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public int ConnectionId { get; set; }

        public string ConnectionName { get; set; }

        public ConnectionTypeEnum ConnectionType { get; set; }

        public string ConnectionTypeString
        {
            get { return this.ConnectionType.ToString(); }
            // A null value, or a string Enum.TryParse cannot parse, is ignored, so ConnectionType
            // keeps its current value.
            set
            {
                if (value == null)
                {
                    return;
                }

                ConnectionTypeEnum type;
                if (Enum.TryParse(value, out type) && (this.ConnectionType != type))
                {
                    this.ConnectionType = type;
                }
            }
        }

        public ConnectionScope Scope { get; set; }

        public string ScopeId { get; set; }

        public string ScopeString
        {
            get { return this.Scope.ToString(); }
            // Same rule as ConnectionTypeString: only a name that parses changes Scope.
            set
            {
                if (value == null)
                {
                    return;
                }

                ConnectionScope internalScope;
                if (Enum.TryParse(value, out internalScope) && (this.Scope != internalScope))
                {
                    this.Scope = internalScope;
                }
            }
        }

        public bool IsAllowManagement { get; set; }

        public bool IsEnabledForProvisioning { get; set; }

        public bool IsEnabledForServiceRequests { get; set; }

        public bool IsEncrypted { get; set; }

        public string CreatedByUser { get; set; }
               
        public DateTime CreatedTime { get; set; }

        public DateTime LastUpdatedTime { get; set; }

        public override string GetCustomProperty(string name)
        {
            // Passes the IsEncrypted flag and the same key name that the IConnection constructor
            // hands to DataProtector.Protect.
            var outputDict = this.GetCustomProperties(this.IsEncrypted, "PlatformConnectionsProtectKey");
            // The lookup ignores case, so asking for "host" finds a stored "Host". If keys differ
            // only in case, the first one enumerated wins. A missing name returns null.
            var existingKey = outputDict.Keys.FirstOrDefault(k => k.Equals(name, StringComparison.OrdinalIgnoreCase));
            if (existingKey != null)
            {
                return outputDict[existingKey];
            }

            return null;
        }

        public PlatformConnectionData()
        {
            CreatedTime = DateTime.UtcNow;
            LastUpdatedTime = DateTime.UtcNow;
        }

        public PlatformConnectionData(IConnection data)
        {
            // This constructor does not chain to the parameterless one, so CreatedTime and
            // LastUpdatedTime are not set here unless the mapper fills them.
            SelbeLix.Operations.Common.DataMapper.Map(data, this);

            // Extract input properties and serialize it as JSON and update CustomProperties
            var inputProperties = SelbeLix.Operations.Common.DataMapper.GetInputProperties(data, typeof(IConnection));

            var protectKey = "PlatformConnectionsProtectKey";
            var cipherText = DataProtector.Protect(inputProperties.ToString(), protectKey);

            // The text is always protected here, so every connection built this way is flagged
            // IsEncrypted, and GetCustomProperty passes that flag on.
            this.CustomPropertiesString = cipherText;
            this.IsEncrypted = true;
        }

        public bool IsExclusiveToTenant(string tenantSubscriptionId)
        {
            // A tenant owns the connection only when Scope is TenantSubscription and ScopeId
            // matches ignoring case. In that case tenantSubscriptionId must not be null, since
            // Equals is called on it.
            if (Scope == ConnectionScope.TenantSubscription)
            {
                if (tenantSubscriptionId.Equals(ScopeId, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
