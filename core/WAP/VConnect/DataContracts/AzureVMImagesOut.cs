/*
 * Result shapes for listing Azure VM images: publishers with their offers, locations, image
 * entries by location, publisher, offer, SKU and version, and image sources.
 */
using System;
using System.Collections.Generic;
using SelbeLix.WAP.VConnect.DataContracts.Azure;

namespace SelbeLix.WAP.VConnect.DataContracts
{
    public class AzureVMImagesOut
    {
        // <Publisher, List<Offer>>
        public Dictionary<string, List<string>> PublisherList { get; set; }
        public List<AzureLocation> LocationList { get; set; }
        public List<AzureVMImages> VMImages { get; set; }
        public List<AzureImageSource> ImageSources { get; set; }

        /// <summary>
        /// Only three of the four collections start empty; ImageSources is not set here and stays
        /// null until assigned, so readers must check it.
        /// </summary>
        public AzureVMImagesOut()
        {
            this.PublisherList = new Dictionary<string, List<string>>();
            this.LocationList = new List<AzureLocation>();
            this.VMImages = new List<AzureVMImages>();
        }
    }

    /// <summary>Where a VM image can be taken from (a file, a VM image), by name.</summary>
    public class AzureImageSource
    {
        public string Name { get; set; }
    }

    public class AzureVMImages
    {
        public string Location { get; set; }
        public string Publisher { get; set; }
        public string Offer { get; set; }
        public string Sku { get; set; }
        public string Version { get; set; }
        public int Order { get; set; }
    }
}
