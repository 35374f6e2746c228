namespace SelbeLix.WAP.VConnect.DataContracts.Azure
{
    /// <summary>
    /// An Azure resource group to create for a subscription connection's resource group.
    /// </summary>
    public class CreateAzureResourceGroupInput
    {
        public int SubscriptionConnectionId { get; set; }
        public long ResourceGroupId { get; set; }
        public string AzureResourceGroup { get; set; }
        public string AzureResourceGroupLocation { get; set; }
    }
}
