/*
 * Extends VirtualNetworkOut with description, network GUID, logical network, resource config id
 * and a list of SpfVirtualSubnet entries. The constructor from IResourceConfigData first creates
 * the empty subnet list, then passes the data to DataMapper.Map and the data's custom properties
 * to DataMapper.FillProperties. UpdateSpfVirtualSubnets then copies the single-subnet fields
 * marked Obsolete into that list as one entry.
 */
using System;
using System.Collections.Generic;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.WAP.VConnect.Public.Contracts.Provider;
using SelbeLix.Operations.Common;

namespace SelbeLix.WAP.VConnect.ApiClient.DataContracts
{
    public class SpfVirtualNetworkOut : VirtualNetworkOut
    {
        public string Description { get; set; }

        public string NetworkGuid { get; set; }

        public string LogicalNetworkName { get; set; }
        public string LogicalNetworkId { get; set; }
        public long ResourceConfigId { get; set; }
        public bool IsCreateMode { get; set; }

        [Obsolete]
        public string SubnetMask { get; set; }
        [Obsolete]
        public string StartingIP { get; set; }
        [Obsolete]
        public int NumIps { get; set; }

        public List<SpfVirtualSubnet> SpfSubnets { get; set; }

        public SpfVirtualNetworkOut()
        {
            SpfSubnets = new List<SpfVirtualSubnet>();
        }

        public SpfVirtualNetworkOut(IResourceConfigData data) : this()
        {
            DataMapper.Map(data, this);
            DataMapper.FillProperties(this, data.GetCustomProperties(false));
        }

        /// <summary>
        /// Adds one subnet named after NetworkName when any of SubnetMask, StartingIP or NumIps is
        /// set. For example, NumIps 10 alone still adds an entry, with the mask and IP as they
        /// stand. Each call appends another entry and leaves the single fields in place.
        /// </summary>
        public void UpdateSpfVirtualSubnets()
        {
            // Add existing subnet information
            if (!String.IsNullOrEmpty(SubnetMask) || !String.IsNullOrEmpty(StartingIP) || NumIps != 0)
            {
                var spfSubnet = new SpfVirtualSubnet()
                {
                    SubnetMask = SubnetMask,
                    StartingIP = StartingIP,
                    NumIps = NumIps,
                    SubnetName = NetworkName
                };
                SpfSubnets.Add(spfSubnet);
            }
        }
    }
}
