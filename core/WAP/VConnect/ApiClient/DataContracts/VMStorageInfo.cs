/*
 * Names a datastore, whether it is selected, and the disk size needed in GB.
 */
namespace SelbeLix.WAP.VConnect.ApiClient.DataContracts
{
    public class VMStorageInfo
    {
        public string DataStoreName { get; set; }

        public bool IsDataStoreSelected { get; set; }

        public long RequiredDiskSizeGB { get; set; }
    }
}
