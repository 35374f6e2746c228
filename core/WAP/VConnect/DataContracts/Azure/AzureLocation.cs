namespace SelbeLix.WAP.VConnect.DataContracts.Azure
{
    /// <summary>
    /// An Azure region as listed for a subscription; the region id is its name.
    /// </summary>
    public class AzureLocation
    {
        public string Name { get; set; }

        public string DisplayName { get; set; }

        public string RegionId { get { return Name; } }
    }
}
