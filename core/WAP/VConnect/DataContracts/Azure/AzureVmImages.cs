using System.Collections.Generic;

namespace SelbeLix.WAP.VConnect.DataContracts.Azure
{
    /// <summary>
    /// An Azure OS image offered to the admin (name, label, description, platform).
    /// </summary>
    public class AzureVMOSImage
    {
        public string Name { get; set; }
        public string Label { get; set; }
        public string Description { get; set; }
        public string VMPlatform { get; set; }
    }

    /// <summary>
    /// An Azure VM image in the marketplace: publisher, offer, SKU and version (or a source name).
    /// </summary>
    public class AzureVmImageResource
    {
        public string Name { get; set; }
        public string Publisher { get; set; }
        public string Offer { get; set; }
        public string Sku { get; set; }
        public string ImageVersion { get; set; }
    }

    /// <summary>
    /// Where a VM image comes from.
    /// </summary>
    public enum AzureVirtualMachineImageSource
    {
        FromFile,
        FromMarket
    }

    /// <summary>
    /// One Azure VM image: name, location, id, tags and its source.
    /// </summary>
    public class AzureVirtualMachineImage
    {
        public AzureVirtualMachineImage()
        {
        }

        public AzureVirtualMachineImage(string name, string location, string id, IDictionary<string, string> tags)
        {
            Name = name;
            Location = location;
            Id = id;
            Tags = tags;
        }

        public string Name { get; set; }
        public string Location { get; set; }
        public string Id { get; set; }
        public IDictionary<string, string> Tags { get; set; }
        public AzureVirtualMachineImageSource ImageSource { get; set; }
        public PurchasePlan Plan { get; set; }
        public OsDiskImage OsDiskImage { get; set; }
        public List<DataDiskImage> DataDiskImages { get; set; } = new List<DataDiskImage>();
    }

    /// <summary>
    /// The marketplace purchase plan a VM image is sold under.
    /// </summary>
    public class PurchasePlan
    {
        public PurchasePlan(string publisher, string name, string product)
        {
            Publisher = publisher;
            Name = name;
            Product = product;
        }

        public string Publisher { get; set; }
        public string Name { get; set; }
        public string Product { get; set; }
    }

    /// <summary>
    /// The OS disk of a VM image: its operating system (the platform's number).
    /// </summary>
    public class OsDiskImage
    {
        public OsDiskImage(int operatingSystem)
        {
            OperatingSystem = operatingSystem;
        }

        public int OperatingSystem { get; set; }
    }

    /// <summary>
    /// A data disk of a VM image, by its LUN.
    /// </summary>
    public class DataDiskImage
    {
        public DataDiskImage(int? lun)
        {
            Lun = lun;
        }

        public int? Lun { get; set; }
    }
}
