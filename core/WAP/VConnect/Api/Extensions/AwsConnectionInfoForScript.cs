/*
 * Copies four fields of an AwsConnection into a smaller object: connection name, region, VPC id
 * and subnet id; nothing else from the connection is carried over.
 */
using SelbeLix.WAP.VConnect.DataContracts.Aws;

namespace SelbeLix.WAP.VConnect.Api.Extensions
{
    internal class AwsConnectionInfoForScript
    {
        public string ConnectionName { get; set; }
        public string VpcId { get; set; }
        public string SubnetId { get; set; }
        public string RegionName { get; set; }

        public static AwsConnectionInfoForScript CreateFrom(AwsConnection ac)
        {
            return new AwsConnectionInfoForScript
                {
                    ConnectionName = ac.ConnectionName,
                    RegionName = ac.RegionName,
                    VpcId = ac.VpcId,
                    SubnetId = ac.SubnetId
                };
        }
    }
}
