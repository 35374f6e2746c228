/*
 * Describes one subnet by name, mask, starting IP and IP count.
 */
namespace SelbeLix.WAP.VConnect.ApiClient.DataContracts
{
    public class SpfVirtualSubnet
    {
        public string SubnetName { get; set; }

        public string SubnetMask { get; set; }

        public string StartingIP { get; set; }

        public int NumIps { get; set; }
    }
}
