namespace SelbeLix.WAP.VConnect.DataContracts.Azure
{
    /// <summary>
    /// An Azure SQL server or database of a resource group, as the dashboard lists them.
    /// </summary>
    public class AzureSqlServer : AzureResource
    {
    }
}
