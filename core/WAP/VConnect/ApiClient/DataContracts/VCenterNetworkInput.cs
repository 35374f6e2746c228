/*
 * Extends NetworkInput with virtual switch, port count, config version and network type. The
 * constructor taking a VirtualNetworkOut passes it and the new object to DataMapper.Map.
 */
using SelbeLix.Operations.Common;

namespace SelbeLix.WAP.VConnect.ApiClient.DataContracts
{
    public class VCenterNetworkInput : NetworkInput
    {
        public string Id { get; set; }
        public string VirtualSwitchName { get; set; }
        public int NumPorts { get; set; }
        public string ConfigVersion { get; set; }
        public string NetworkType { get; set; }
        public VCenterNetworkInput()
        {

        }

        public VCenterNetworkInput(VirtualNetworkOut data) : this()
        {
            DataMapper.Map(data, this);
        }
    }
}
