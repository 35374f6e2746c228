namespace SelbeLix.WAP.VConnect.Api.Tasks.Sync
{
    /// <summary>
    /// Custom property keys of an Azure platform connection that the Azure sync reads: the name its
    /// tenant resource group is built from, and the key it passes on as the storage account name.
    /// </summary>
    public static class CustomPropertyKeys
    {
        public const string Name = "Name";
        public const string ApiVersion = "ApiVersion";
    }
}
