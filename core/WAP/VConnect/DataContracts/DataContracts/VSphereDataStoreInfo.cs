/*
 * vSphere datastore record with name, capacity, free space and actual free space as whole
 * gigabytes.
 */
namespace SelbeLix.WAP.VConnect.DataContracts.DataContracts
{
    public class VSphereDataStoreInfo
    {
        public string Name { get; set; }
        public long CapacityGB { get; set; }
        public long FreeSpaceGB { get; set; }
        public long ActualFreeSpaceGB { get; set; }
    }
}
