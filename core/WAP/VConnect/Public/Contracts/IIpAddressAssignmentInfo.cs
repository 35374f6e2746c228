namespace SelbeLix.WAP.VConnect.Public.Contracts
{
    using SelbeLix.WAP.VConnect.Public.Contracts.Provider;

    /// <summary>
    /// Public interface for IP address assignment information.
    /// </summary>
    public interface IIpAddressAssignmentInfo : IIpAddressAllocationData
    {
        /// <summary>
        /// Gets or sets the alternate gateway.
        /// </summary>
        string AlternateGateway { get; set; }

        /// <summary>
        /// Gets or sets the default gateway.
        /// </summary>
        string DefaultGateway { get; set; }

        /// <summary>
        /// Gets or sets the DNS.
        /// </summary>
        string Dns { get; set; }

        /// <summary>
        /// Gets or sets the subnet mask.
        /// </summary>
        string SubnetMask { get; set; }

        /// <summary>
        /// Gets or sets the WINS.
        /// </summary>
        string Wins { get; set; }
    }
}
