/*
 * Represents a connection to a websites admin endpoint in two forms, a full one holding the
 * password and an output one without it. Both always report ConnectionType as WapWebsites and
 * stamp creation and update times in UTC when constructed. Their IConnectionData constructors
 * first copy shared fields with DataMapper, then fill further properties from the connection's
 * custom properties, read using the data's encryption flag and a protection key name.
 */
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.DataContracts.WapWebsites;
using SelbeLix.WAP.VConnect.DataContracts.WindowsServer;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using System;

namespace SelbeLix.WAP.VConnect.DataContracts.WapWebsites
{
    public class WapWebsitesConnection : PlatformConnectionImplBase
    {
        public string AdminEndpointUrl { get; set; }
        public string AdfsAuthEndpointUrl { get; set; }
        public string Domain { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string WebsitesCloudId { get; set; }

        /// <summary>
        /// The empty setter discards any value, so mapping or deserialization cannot change the
        /// type.
        /// </summary>
        public override ConnectionTypeEnum ConnectionType { get { return ConnectionTypeEnum.WapWebsites; } set { } }

        public WapWebsitesConnection() : base()
        {
            CreatedTime = DateTime.UtcNow;
            LastUpdatedTime = DateTime.UtcNow;
        }

        public WapWebsitesConnection(IConnectionData data) : this()
        {
            DataMapper.Map(data, this);

            DataMapper.FillProperties(this, data.GetCustomProperties(data.IsEncrypted, "PlatformConnectionsProtectKey"));
        }
    }

    public class WapWebsitesConnectionOut : PlatformConnectionImplBase
    {
        public string AdminEndpointUrl { get; set; }
        public string AdfsAuthEndpointUrl { get; set; }
        public string Domain { get; set; }
        public string UserName { get; set; }
        public string CloudId { get; set; }

        public override ConnectionTypeEnum ConnectionType { get { return ConnectionTypeEnum.WapWebsites; } set { } }

        public WapWebsitesConnectionOut() : base()
        {
            CreatedTime = DateTime.UtcNow;
            LastUpdatedTime = DateTime.UtcNow;
        }

        public WapWebsitesConnectionOut(IConnectionData data) : this()
        {
            // Runs after this(), so any times copied by the mapper replace the construction
            // stamps, and custom properties are filled last.
            DataMapper.Map(data, this);

            DataMapper.FillProperties(this, data.GetCustomProperties(data.IsEncrypted, "PlatformConnectionsProtectKey"));
        }
    }
}
