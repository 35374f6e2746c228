/*
 * Carries one IP address assignment, with its subnet, gateways, DNS and WINS settings. It also
 * holds the ids that tie it to a pool, a range and a linked VM configuration, allocation and
 * reservation flags, a row version and an update time.
 */
using System;
using SelbeLix.WAP.VConnect.Public.Contracts;




namespace SelbeLix.WAP.VConnect.DataContracts
{
    public class IpAddressAssignmentInfo : IIpAddressAssignmentInfo
    {
        public IIpAddressRangeData IpAddressRange { get; set; }

        public string IpAddress { get; set; }
        public string SubnetMask { get; set; }
        public string DefaultGateway { get; set; }
        public string AlternateGateway { get; set; }
        public string Dns { get; set; }
        public string Wins { get; set; }

        public int Id { get; set; }
        public int IpAddressPoolId { get; set; }
        public int IpAddressRangeId { get; set; }

        public bool IsAllocated { get; set; }
        public bool IsReserved { get; set; }

        public int LinkedVMConfigDataId { get; set; }
        /// <summary>
        /// Kept as a raw byte array; nothing in this type reads or compares it.
        /// </summary>
        public byte[] RowVersion { get; set; }
        public DateTime UpdatedOn { get; set; }
    }

    
}
