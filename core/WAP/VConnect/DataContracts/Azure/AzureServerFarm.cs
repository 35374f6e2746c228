/*
 * Azure server farm resource that adds its SKU name and tier to the AzureResource fields.
 */
namespace SelbeLix.WAP.VConnect.DataContracts.Azure
{
    public class AzureServerFarm : AzureResource
    {
        public string SkuName { get; set; }

        public string SkuTier { get; set; }
    }
}
