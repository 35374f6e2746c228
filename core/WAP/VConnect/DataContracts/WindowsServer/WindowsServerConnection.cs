/*
 * Represents a Windows Server connection by computer name and credentials: WindowsServerConnection
 * holds the password, while WindowsServerConnectionOut omits it and adds read-only id, name,
 * displayName, Type and Status for display. Both always report ConnectionType as WindowsServer.
 * Built from IConnectionData, each maps shared fields and then fills further properties from
 * custom properties read using the data's encryption flag and a protection key name; the output
 * form can also be mapped from a full connection.
 */
using SelbeLix.WAP.VConnect.DataContracts.Roles;
using SelbeLix.WAP.VConnect.DataContracts.WapWebsites;
using SelbeLix.WAP.VConnect.DataContracts.WindowsServer;
using System;
using Newtonsoft.Json;
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.Public.Contracts;
using VT = SelbeLix.WAP.VConnect.Public.Contracts.VSphere;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;

namespace SelbeLix.WAP.VConnect.DataContracts.WindowsServer
{
    public class WindowsServerConnection : PlatformConnectionImplBase
    {
        public string ComputerName { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }

        public override ConnectionTypeEnum ConnectionType { get { return ConnectionTypeEnum.WindowsServer; } set { } }

        public WindowsServerConnection()
        {
            CreatedTime = DateTime.UtcNow;
            LastUpdatedTime = DateTime.UtcNow;
        }

        public WindowsServerConnection(IConnectionData data) : this()
        {
            DataMapper.Map(data, this);
            DataMapper.FillProperties(this, data.GetCustomProperties(data.IsEncrypted, "PlatformConnectionsProtectKey"));
        }
    }

    public class WindowsServerConnectionOut : PlatformConnectionImplBase
    {
        /// <summary>
        /// id and name both return ConnectionId as text, so a connection with id 7 shows "7" for
        /// each.
        /// </summary>
        public string id { get { return ConnectionId.ToString(); } }
        public string Type { get { return "WindowsServerConnection"; } }
        public string name { get { return id; } }
        public string displayName { get { return ConnectionName; } }
        public string ComputerName { get; set; }
        public string UserName { get; set; }
        public string Status { get { return IsEnabledForProvisioning ? "Enabled" : "Disabled"; } }
        public override ConnectionTypeEnum ConnectionType { get { return ConnectionTypeEnum.WindowsServer; } set { } }

        public WindowsServerConnectionOut()
        {
            CreatedTime = DateTime.UtcNow;
            LastUpdatedTime = DateTime.UtcNow;
        }
        /// <summary>
        /// Unlike the full type, this constructor and the next do not chain to the parameterless
        /// one, so the UTC creation and update stamps are not set here.
        /// </summary>
        public WindowsServerConnectionOut(IConnectionData data)
        {
            DataMapper.Map(data, this);
            DataMapper.FillProperties(this, data.GetCustomProperties(data.IsEncrypted, "PlatformConnectionsProtectKey"));
        }
        public WindowsServerConnectionOut(WindowsServerConnection data)
        {
            DataMapper.Map(data, this);
        }
    }
}
