/*
 * Input shape for an IP address pool, made only of settable properties. Address ranges and
 * reserved addresses travel as single strings, not as lists, and the empty constructor leaves
 * every field at its default.
 */
namespace SelbeLix.WAP.VConnect.ApiClient.DataContracts.IpPools
{
    public class IpAddressPoolInput
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string SubnetMask { get; set; }

        public string DefaultGateway { get; set; }

        public string AlternateGateway { get; set; }

        public string Dns { get; set; }
        
        public string Wins { get; set; }

        public string IpAddressRanges { get; set; }

        public string ReservedIpAddresses { get; set; }

        public IpAddressPoolInput()
        {
        }
    }
}
