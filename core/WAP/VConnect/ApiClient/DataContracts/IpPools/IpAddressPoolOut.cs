/*
 * Carries an IP address pool back to API callers. The data constructor copies each field by hand
 * from IpAddressPoolData and flattens the pool's range objects into one comma-separated string.
 */
using System;
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.Operations.Common;

namespace SelbeLix.WAP.VConnect.ApiClient.DataContracts.IpPools
{
    public class IpAddressPoolOut
    {
        /// <summary>
        /// The lower-case id is derived from Id, so a pool with Id 7 serializes "7" here.
        /// </summary>
        public string id => Id.ToString();

        public string Type => "IpPool";

        public int Id { get; set; }

        public string Name { get; set; }

        public string SubnetMask { get; set; }

        public string DefaultGateway { get; set; }

        public string AlternateGateway { get; set; }

        public string DNS { get; set; }

        public string WINS { get; set; }

        public string IpAddressRanges { get; set; }

        public string ReservedIpAddresses { get; set; }

        public IpAddressPoolOut()
        {
        }

        /// <summary>
        /// The ranges come out as "start-end" (or the single address), comma separated.
        /// </summary>
        public IpAddressPoolOut(SelbeLix.WAP.VConnect.Common.Data.IpAddressPoolData data)
        {
            Id = data.Id;
            Name = data.Name;
            SubnetMask = data.SubnetMask;
            DefaultGateway = data.DefaultGateway;
            AlternateGateway = data.AlternateGateway;
            // The source's Dns and Wins land in upper-case DNS and WINS, so the names differ
            // between input and output.
            DNS = data.Dns;
            WINS = data.Wins;
            ReservedIpAddresses = data.ReservedIpAddresses;
            IpAddressRanges = string.Join(",", System.Linq.Enumerable.Select(data.IpAddressRanges, r => r.StartingIp == r.EndingIp ? r.StartingIp : r.StartingIp + "-" + r.EndingIp));
        }
    }
}
