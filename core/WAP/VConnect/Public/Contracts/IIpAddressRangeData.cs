namespace SelbeLix.WAP.VConnect.Public.Contracts
{
    using System.Collections.Generic;
    using System.Net;

    /// <summary>
    /// Public interface for IIpAddressRangeData.
    /// </summary>
    public interface IIpAddressRangeData
    {
        /// <summary>
        /// Ending ip.
        /// </summary>
        string EndingIp { get; set; }

        /// <summary>
        /// Method to get ending ip.
        /// </summary>
        /// <returns>Ip address</returns>
        IPAddress GetEndingIp();

        /// <summary>
        /// Get range string. e.g 10.108.2.100-10.108.2.200.
        /// </summary>
        /// <returns>Ip address string</returns>
        string GetRangeString();

        /// <summary>
        /// Method to get starting ip.
        /// </summary>
        /// <returns>Starting IP</returns>
        IPAddress GetStartingIp();

        /// <summary>
        /// IpAddress range id.
        /// </summary>
        int Id { get; set; }

        /// <summary>
        /// IpAddressAllocations.
        /// </summary>
#pragma warning disable SA1623 // Property summary documentation should match accessors
        IEnumerable<IIpAddressAllocationData> IpAddressAllocations { get; }
#pragma warning restore SA1623 // Property summary documentation should match accessors

        /// <summary>
        /// IpAddressPool of this range.
        /// </summary>
        IIpAddressPoolData IpAddressPool { get; }

        /// <summary>
        /// IpAddressPool id.
        /// </summary>
        int IpAddressPoolId { get; set; }

        /// <summary>
        /// RowVersion.
        /// </summary>
        byte[] RowVersion { get; set; }

        /// <summary>
        /// Starting ip.
        /// </summary>
        string StartingIp { get; set; }
    }
}
