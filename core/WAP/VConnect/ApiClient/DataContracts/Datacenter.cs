/*
 * Pairs a datacenter name with the names of its clusters.
 */
using System;
using System.Collections.Generic;

namespace SelbeLix.WAP.VConnect.ApiClient.DataContracts
{
    public class Datacenter
    {
        public string Name { get; set; }

        public List<String> Clusters { get; set; }
    }
}
