/*
 * Extends VirtualNetworkOut with resource config id, port count, config version, virtual switch
 * name and network type.
 */
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using SelbeLix.Operations.Common;


namespace SelbeLix.WAP.VConnect.ApiClient.DataContracts
{
    public class VCenterVirtualNetworkOut : VirtualNetworkOut
    {
        public long ResourceConfigId { get; set; }
        public int NumPorts { get; set; }
        public string ConfigVersion { get; set; }
        public string VirtualSwitchName { get; set; }
        public string NetworkType { get; set; }

        public VCenterVirtualNetworkOut()
        {}

        /// <summary>
        /// Passes the data to DataMapper.Map, then passes its custom properties to
        /// DataMapper.FillProperties, so whatever FillProperties sets is set last.
        /// </summary>
        public VCenterVirtualNetworkOut(IResourceConfigData data)
        {
            DataMapper.Map(data, this);
            DataMapper.FillProperties(this, data.GetCustomProperties(false));
        }
    }
}
