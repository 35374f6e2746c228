/*
 * Carries the OpenStack connection fields a caller submits. Its URL, domain, credential, project
 * and zone members match OpenStackConnection one for one, and OpenStackConnection's constructor
 * copies them through DataMapper.Map.
 */
using System;
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;

namespace SelbeLix.WAP.VConnect.DataContracts.OpenStack
{
    public class OpenStackConnectionIn : PlatformConnectionImplBase
    {
        public string Url { get; set; }
        public string Domain { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public string ProjectId { get; set; }

        public string AvailabilityZone { get; set; }
        /// <summary>
        /// The type always reads OpenStack; values assigned through the empty setter are discarded.
        /// </summary>
        public override ConnectionTypeEnum ConnectionType { get { return ConnectionTypeEnum.OpenStack; } set { } }
        public OpenStackConnectionIn()
        {
            this.CreatedTime = DateTime.UtcNow;
            this.LastUpdatedTime = DateTime.UtcNow;
        }
        /// <summary>
        /// Chains to the parameterless constructor for the UTC timestamps, then maps the members
        /// and fills them from the custom properties.
        /// </summary>
        public OpenStackConnectionIn(IConnectionData data) : this()
        {
            DataMapper.Map(data, this);
            DataMapper.FillProperties(this, data.GetCustomProperties(data.IsEncrypted, "PlatformConnectionsProtectKey"));
        }
    }
}
