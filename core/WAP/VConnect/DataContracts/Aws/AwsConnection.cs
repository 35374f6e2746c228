using System;
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;

namespace SelbeLix.WAP.VConnect.DataContracts.Aws
{
    /// <summary>
    /// An AWS account connection: access keys, region and the VPC and subnet new VMs go into.
    /// </summary>
    public class AwsConnection : PlatformConnectionImplBase
    {
        public string AwsAccessKeyId { get; set; }
        public string AwsSecretAccessKey { get; set; }
        public string RegionName { get; set; }
        public string VpcId { get; set; }
        public string SubnetId { get; set; }

        public override ConnectionTypeEnum ConnectionType { get { return ConnectionTypeEnum.Aws; } set { } }

        public AwsConnection()
        {
            CreatedTime = DateTime.UtcNow;
            LastUpdatedTime = DateTime.UtcNow;
        }

        public AwsConnection(IConnectionData data) : this()
        {
            DataMapper.Map(data, this);
            DataMapper.FillProperties(this, data.GetCustomProperties(data.IsEncrypted, "PlatformConnectionsProtectKey"));
        }
    }

    /// <summary>
    /// An AWS connection as the admin API receives it.
    /// </summary>
    public class AwsConnectionIn : AwsConnection
    {
        public AwsConnectionIn()
        {
        }

        public AwsConnectionIn(IConnectionData data) : base(data)
        {
        }
    }
}
