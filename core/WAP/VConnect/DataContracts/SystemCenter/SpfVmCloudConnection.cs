using System;
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;

namespace SelbeLix.WAP.VConnect.DataContracts.SystemCenter
{
    /// <summary>
    /// A System Center VM cloud reached through SPF: the SPF server and login, and the VMM stamp
    /// and cloud the VMs live in.
    /// </summary>
    public class SpfVmCloudConnection : PlatformConnectionImplBase
    {
        /// <summary>The part of a VMM owner unit id that marks a tenant's resources.</summary>
        public const string GlobalSecureTenantIdPrefix = "tenant";

        public string SpfServerUrl { get; set; }
        public string SpfUserName { get; set; }
        public string SpfPassword { get; set; }
        public string SpfDomain { get; set; }
        public string VmmStampId { get; set; }
        public string VmmStampName { get; set; }
        public string VmmStampUserName { get; set; }
        public string VmmStampPassword { get; set; }
        public string VmmCloudId { get; set; }
        public string VmmCloudName { get; set; }
        public string OperationTemplatesDirectory { get; set; }
        public bool IsSDNConfigured { get; set; }
        public SpfProviderVersionEnum SpfProviderVersion { get; set; }

        /// <summary>The networks chosen for the connection (its "Networks" custom property).</summary>
        public System.Collections.Generic.List<SpfNetworkInfo> Networks { get; set; }

        public override ConnectionTypeEnum ConnectionType { get { return ConnectionTypeEnum.SpfVmCloud; } set { } }

        /// <summary>
        /// Same SPF server (address, case ignored) and VMM cloud.
        /// </summary>
        public bool IsDuplicateConnection(SpfVmCloudConnection other)
        {
            return string.Equals(SpfServerUrl, other.SpfServerUrl, System.StringComparison.OrdinalIgnoreCase) && string.Equals(VmmCloudId, other.VmmCloudId, System.StringComparison.OrdinalIgnoreCase);
        }

        public SpfVmCloudConnection()
        {
            CreatedTime = DateTime.UtcNow;
            LastUpdatedTime = DateTime.UtcNow;
        }

        public SpfVmCloudConnection(IConnectionData data) : this()
        {
            DataMapper.Map(data, this);
            DataMapper.FillProperties(this, data.GetCustomProperties(data.IsEncrypted, "PlatformConnectionsProtectKey"));
        }

        /// <summary>The VMM stamp's id (VmmStampId as a Guid).</summary>
        public Guid StampId()
        {
            return Guid.Parse(VmmStampId);
        }

        /// <summary>
        /// The user a tenant's VMM user role is named after: the given user, or the connection's
        /// SPF user when none is given.
        /// </summary>
        public string GetUserRoleId(string userName)
        {
            return string.IsNullOrEmpty(userName) ? SpfUserName : userName;
        }

        /// <summary>The given networks, none when null.</summary>
        public System.Collections.Generic.List<SpfNetworkInfo> GetConnectionNetworks(System.Collections.Generic.List<SpfNetworkInfo> networks)
        {
            return networks ?? new System.Collections.Generic.List<SpfNetworkInfo>();
        }

        /// <summary>The VMM cloud's id (VmmCloudId as a Guid).</summary>
        public Guid CloudId()
        {
            return Guid.Parse(VmmCloudId);
        }
    }
}
