/*
 * Holds the OpenStack types exchanged with the portals. Domain is the JSON-serialized domain part
 * of a password login. OpenStackConnectionOut is a connection view built either from a stored
 * connection record or from an OpenStackConnection. Both views are filled through DataMapper.
 */
using Newtonsoft.Json;
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;

namespace SelbeLix.WAP.VConnect.DataContracts.OpenStack
{
    /// <summary>
    /// The domain part of an OpenStack (Keystone v3) password login.
    /// </summary>
    public class Domain
    {
        public Domain()
        {
        }

        public Domain(string name)
        {
            this.Name = name;
        }

        /// <summary>
        /// Serialized as the lowercase "name" key, so a Domain("Default") is written as
        /// {"name":"Default"}.
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }
    }

    /// <summary>
    /// An OpenStack connection as listed to the portals (the password is not returned).
    /// </summary>
    public class OpenStackConnectionOut : PlatformConnectionImplBase
    {
        public string Url { get; set; }
        public string Domain { get; set; }
        public string UserName { get; set; }
        public string ProjectId { get; set; }
        public string AvailabilityZone { get; set; }
        public System.Collections.Generic.List<OpenStackNetworkInfo> Networks { get; set; }

        /// <summary>
        /// The connection type is fixed; the empty setter ignores any value a mapper or caller
        /// assigns.
        /// </summary>
        public override ConnectionTypeEnum ConnectionType { get { return ConnectionTypeEnum.OpenStack; } set { } }

        public OpenStackConnectionOut()
        {
        }

        public OpenStackConnectionOut(IConnectionData data)
        {
            DataMapper.Map(data, this);
            // Runs after Map: the record's custom properties are read by passing its IsEncrypted
            // flag and the protect-key name, and FillProperties sets members of this object from
            // them.
            DataMapper.FillProperties(this, data.GetCustomProperties(data.IsEncrypted, "PlatformConnectionsProtectKey"));
        }

        public OpenStackConnectionOut(OpenStackConnection data)
        {
            DataMapper.Map(data, this);
        }
    }
}
