/*
 * Payload with a disk name and its DiskSizeGB, both held as strings.
 */
namespace SelbeLix.WAP.VConnect.Api.Extensions
{
    public class VMDiskOperationResult
    {
        public string DiskName { get; set; }
        public string DiskSizeGB { get; set; }
    }
}
