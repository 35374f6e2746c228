/*
 * vSphere template record with name, platform, guest full name, NIC count and total disk size as
 * whole gigabytes.
 */
namespace SelbeLix.WAP.VConnect.DataContracts.DataContracts
{
    public class VSphereTemplateInfo
    {
        public string TemplateName { get; set; }

        public string VMPlatform { get; set; }

        public string GuestFullName { get; set; }

        public int NumNicCards { get; set; }

        public long TotalHardDiskSizeGB { get; set; }
    }
}
