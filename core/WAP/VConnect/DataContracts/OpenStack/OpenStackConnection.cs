/*
 * Holds an OpenStack platform connection: endpoint URL, domain, credentials, project id and
 * availability zone, with the type fixed to OpenStack. It can be built empty with UTC timestamps,
 * from stored IConnectionData through mapping plus custom properties, or straight from an
 * OpenStackConnectionIn.
 */
using System;
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;

namespace SelbeLix.WAP.VConnect.DataContracts.OpenStack
{
    public class OpenStackConnection : PlatformConnectionImplBase
    {
        public string Url { get; set; }
        public string Domain { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string ProjectId { get; set; }

        public string AvailabilityZone { get; set; }
        public override ConnectionTypeEnum ConnectionType { get { return ConnectionTypeEnum.OpenStack; } set { } }
        public OpenStackConnection()
        {
            this.CreatedTime = DateTime.UtcNow;
            this.LastUpdatedTime = DateTime.UtcNow;
        }
        public OpenStackConnection(IConnectionData data) : this()
        {
            DataMapper.Map(data, this);
            DataMapper.FillProperties(this, data.GetCustomProperties(data.IsEncrypted, "PlatformConnectionsProtectKey"));
        }
        /// <summary>
        /// This constructor does not chain to the parameterless one, so the timestamps are not set
        /// to the current time here and hold only what Map assigns.
        /// </summary>
        public OpenStackConnection(OpenStackConnectionIn data)
        {
            DataMapper.Map(data, this);
        }
    }
}
