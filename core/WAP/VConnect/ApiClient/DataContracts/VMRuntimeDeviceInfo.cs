/*
 * VMRuntimeDeviceInfo describes a runtime device with free-form name/value information and an
 * optional total size in KB; VirtualDiskInfo reduces one such device to a name and a size.
 */
using System;
using System.Collections.Generic;

namespace SelbeLix.WAP.VConnect.ApiClient.DataContracts
{
    public class VMRuntimeDeviceInfo
    {
        public string Name { get; set; }

        public string Type { get; set; }

        public Dictionary<string, string> Information { get; set; }

        public long? TotalSizeKB { get; set; }
    }

    public class VirtualDiskInfo
    {
        public string Name { get; set; }

        public string SizeGB { get; set; }

        public VirtualDiskInfo()
        {}

        public VirtualDiskInfo(VMRuntimeDeviceInfo runtimeDiskInfo)
        {
            Name = runtimeDiskInfo.Name;
            // Reads the "Size (GB)" entry as text; a missing key leaves SizeGB null, and
            // Information must not be null.
            runtimeDiskInfo.Information.TryGetValue("Size (GB)", out string sizeInGb);
            SizeGB = sizeInGb;
        }
    }
}
