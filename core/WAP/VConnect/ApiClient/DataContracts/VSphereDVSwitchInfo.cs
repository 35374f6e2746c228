/*
 * VSphereDVSwitchInfo holds one DV switch name, and ConnectionDVSwitchesIn pairs a connection id
 * and type with a list of them. The JSON held in VSphereConnectionInfo.DVSwitches is parsed into
 * these objects, so it keys each name as DVSwitchName.
 */
using System.Collections.Generic;
using SelbeLix.Operations.Common;
using SelbeLix.WAP.VConnect.Public.Contracts;

namespace SelbeLix.WAP.VConnect.ApiClient.DataContracts
{
    public class VSphereDVSwitchInfo
    {
        public string DVSwitchName { get; set; }
    }

    public class ConnectionDVSwitchesIn
    {
        public int ConnectionId { get; set; }

        public ConnectionTypeEnum ConnectionType { get; set; }

        public List<VSphereDVSwitchInfo> DVSwitches { get; set; }
    }
}
