/*
 * VSphereNetworkInfo describes one network (id, name, type, virtual switch, port count, config
 * version) and implements IResourceInfo. ConnectionNetworksIn pairs a connection id and type with
 * such networks and a list of available network names. VSphereConnectionInfoOut parses the
 * Networks JSON string into VSphereNetworkInfo objects, so that JSON's keys follow these property
 * names.
 */
using System;
using System.Collections.Generic;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;

namespace SelbeLix.WAP.VConnect.ApiClient.DataContracts
{
    public class VSphereNetworkInfo : IResourceInfo
    {
        public string Id { get; set; }
        public string NetworkName { get; set; }
        public string Type { get; set; }
        public string VirtualSwitchName { get; set; }
        public int NumPorts { get; set; }
        public string ConfigVersion { get; set; }
    }

    public class ConnectionNetworksIn
    {
        public int ConnectionId { get; set; }

        public ConnectionTypeEnum ConnectionType { get; set; }

        public List<VSphereNetworkInfo> Networks { get; set; }

        public List<string> AvailableNetworks { get; set; }
    }
}
