/*
 * Holds a Data Domain connection's server URL and login on top of the common platform connection
 * fields, and can be built from stored connection data.
 */
using System;
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;

namespace SelbeLix.WAP.VConnect.DataContracts.DataDomain
{
    /// <summary>
    /// A Data Domain storage connection: its management URL and login.
    /// </summary>
    public class DataDomainConnectionIn : PlatformConnectionImplBase
    {
        public string ServerUrl { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }

        /// <summary>
        /// The getter always reports DataDomain and the setter discards its value, so mapping or
        /// deserializing cannot change the type.
        /// </summary>
        public override ConnectionTypeEnum ConnectionType { get { return ConnectionTypeEnum.DataDomain; } set { } }

        public DataDomainConnectionIn()
        {
            // Both timestamps start at the construction time in UTC; the data constructor runs
            // this first through this().
            CreatedTime = DateTime.UtcNow;
            LastUpdatedTime = DateTime.UtcNow;
        }

        public DataDomainConnectionIn(IConnectionData data) : this()
        {
            DataMapper.Map(data, this);
            // Custom properties are applied after the base mapping. They are read with the named
            // protect key when the stored data is marked encrypted, then filled onto this object.
            DataMapper.FillProperties(this, data.GetCustomProperties(data.IsEncrypted, "PlatformConnectionsProtectKey"));
        }
    }
}
