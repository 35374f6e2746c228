/*
 * Holds one resource group's id, name and location as plain strings.
 */
namespace SelbeLix.WAP.Billing.Common.Lanvitor
{
    public class AzureStackResourceGroupValue
    {
        public string id { get; set; }

        public string name { get; set; }

        public string location { get; set; }
    }
}
