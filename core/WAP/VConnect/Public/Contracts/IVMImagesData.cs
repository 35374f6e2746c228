namespace SelbeLix.WAP.VConnect.Public.Contracts
{
    /// <summary>
    /// Public interface for IVMImagesData.
    /// </summary>
    public interface IVMImagesData
    {
        /// <summary>
        /// Gets or sets Id.
        /// </summary>
        int Id { get; set; }

        /// <summary>
        /// Gets or sets Location.
        /// </summary>
        string Location { get; set; }

        /// <summary>
        /// Gets or sets Publisher.
        /// </summary>
        string Publisher { get; set; }

        /// <summary>
        /// Gets or sets Offer.
        /// </summary>
        string Offer { get; set; }

        /// <summary>
        /// Gets or sets Sku.
        /// </summary>
        string Sku { get; set; }

        /// <summary>
        /// Gets or sets Version.
        /// </summary>
        string Version { get; set; }

        /// <summary>
        /// Gets or sets Order.
        /// </summary>
        int Order { get; set; }
    }
}
