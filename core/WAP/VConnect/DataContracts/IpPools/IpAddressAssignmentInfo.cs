/*
 * Carries one pool IP address with its network settings, allocation and reservation flags, linked
 * VM configuration, range and row version, and serves both as an assignment view and as allocation
 * data through its two interfaces.
 */
using SelbeLix.WAP.VConnect.Public.Contracts;
using System;

namespace SelbeLix.WAP.VConnect.DataContracts.IpPools
{
    public class IpAddressAssignmentInfo : IIpAddressAssignmentInfo, IIpAddressAllocationData
    {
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
        public byte[] RowVersion { get; set; }
        public DateTime UpdatedOn { get; set; }
        public IIpAddressRangeData IpAddressRange { get; set; }
    }
}
