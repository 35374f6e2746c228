/*
 * Holds host counts and host CPU counts for vCenter, SPF and OpenStack. The three count objects
 * are created up front, so every count reads 0 until it is set.
 */
namespace SelbeLix.WAP.VConnect.DataContracts
{
    public class LicenseHostInfo
    {
        public HostCountInfo VCenterHostInfo { get; set; }
        public HostCountInfo SpfHostInfo { get; set; }
        public HostCountInfo OpenStackHostInfo { get; set; }

        public LicenseHostInfo()
        {
            VCenterHostInfo = new HostCountInfo();
            SpfHostInfo = new HostCountInfo();
            OpenStackHostInfo = new HostCountInfo();
        }
    }
    public class HostCountInfo
    {
        public int HostCount { get; set; }
        public int HostCpuCount { get; set; }

        public HostCountInfo()
        {           
        }
    }
}
