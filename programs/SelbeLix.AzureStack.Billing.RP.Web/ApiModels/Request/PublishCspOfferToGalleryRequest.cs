namespace SelbeLix.AzureStack.Billing.RP.Web.ApiModels.Request
{
    using System.Collections.Generic;

    /// <summary>
    /// Represents a request to publish CSP offers to the gallery.
    /// </summary>
    public class PublishCspOfferToGalleryRequest
    {
        /// <summary>
        /// Gets or sets CSP offer IDs.
        /// </summary>
        public List<string> CspOfferIds { get; set; }
    }
}
