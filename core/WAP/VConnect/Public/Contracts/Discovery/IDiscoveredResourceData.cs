namespace SelbeLix.WAP.VConnect.Public.Contracts.Discovery
{
    /// <summary>
    /// Defines the contract for the Discovered resource data.
    /// </summary>
    /// <remarks>
    /// This contract adds the variable size resource data
    /// </remarks>
    public interface IDiscoveredResourceData : IDiscoveredResource
    {
        /// <summary>
        /// Raw bytes of variable size, kept apart from the fixed fields.
        /// </summary>
        byte[] ResourceData { get; set; }
    }
}
