/*
 * Summarizes one datastore: its name, type, URL and host server, whether it is accessible and
 * configured, and its capacity and free space in bytes as long values.
 */
using System;

namespace SelbeLix.WAP.VConnect.ApiClient.DataContracts
{
    public class DataStoreSummaryInfoOut
    {
        public string Name { get; set; }

        public string Type { get; set; }

        public bool IsAccessible { get; set; }

        public bool IsConfigured { get; set; }

        public long CapacityBytes { get; set; }

        public long FreespaceBytes { get; set; }

        public long UncommittedSpace { get; set; }

        public string Url { get; set; }

        public string HostServerUrl { get; set; }
    }
}
