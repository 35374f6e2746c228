namespace SelbeLix.WAP.VConnect.Public.Contracts
{
    using System.Collections.Generic;

    /// <summary>
    /// Public interface for Ip address pool.
    /// </summary>
    public interface IIpAddressPoolData
    {
        /// <summary>
        /// Gets or sets AlternateGateway.
        /// </summary>
        string AlternateGateway { get; set; }

        /// <summary>
        /// Gets or sets DefaultGateway.
        /// </summary>
        string DefaultGateway { get; set; }

        /// <summary>
        /// Gets or sets Dns.
        /// </summary>
        string Dns { get; set; }

        /// <summary>
        /// Gets or sets Wins.
        /// </summary>
        string Wins { get; set; }

        /// <summary>
        /// IpAddressPool id.
        /// </summary>
        int Id { get; set; }

        /// <summary>
        /// Gets or sets IpAddressRanges.
        /// </summary>
#pragma warning disable SA1623 // Property summary documentation should match accessors
        IEnumerable<IIpAddressRangeData> IpAddressRanges { get; }
#pragma warning restore SA1623 // Property summary documentation should match accessors

        /// <summary>
        /// Name of the IpAddressPool.
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// RowVersion.
        /// </summary>
        byte[] RowVersion { get; set; }

        /// <summary>
        /// Subnet Mask.
        /// </summary>
        string SubnetMask { get; set; }
    }
}
