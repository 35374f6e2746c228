/*
 * Models a SQL Server platform connection. The server name and login are kept as plain members. A
 * stored connection record is mapped into this shape, with the remaining values taken from its
 * custom properties.
 */
using System;
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;

namespace SelbeLix.WAP.VConnect.DataContracts.SystemCenter
{
    /// <summary>
    /// A SQL Server connection: the server name and its login.
    /// </summary>
    public class SqlServerConnection : PlatformConnectionImplBase
    {
        public string SqlServerName { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }

        /// <summary>
        /// The type is fixed to SqlServer; assignments to it are ignored.
        /// </summary>
        public override ConnectionTypeEnum ConnectionType { get { return ConnectionTypeEnum.SqlServer; } set { } }

        public SqlServerConnection()
        {
            // Both times start at the current UTC time, so a connection built in code is stamped
            // as new.
            CreatedTime = DateTime.UtcNow;
            LastUpdatedTime = DateTime.UtcNow;
        }

        /// <summary>
        /// Chains to the parameterless constructor, so the timestamps are set first and any values
        /// the mapping copies replace them.
        /// </summary>
        public SqlServerConnection(IConnectionData data) : this()
        {
            DataMapper.Map(data, this);
            DataMapper.FillProperties(this, data.GetCustomProperties(data.IsEncrypted, "PlatformConnectionsProtectKey"));
        }
    }
}
