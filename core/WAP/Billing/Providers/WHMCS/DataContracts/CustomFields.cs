/*
 * Shapes for custom fields, held as an array of id, name and value entries.
 */
namespace SelbeLix.WAP.Billing.Providers.WHMCS.DataContracts
{
    public class CustomFields
    {
        public CustomField[] CustomField { get; set; }
    }

    public class CustomField
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public string Value { get; set; }
    }
}
