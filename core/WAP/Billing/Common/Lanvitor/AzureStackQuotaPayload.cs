/*
 * Shapes a quota listing: a value list of entries, each with a unit, a current value, a limit, and
 * a name object holding a raw value and a localized value.
 */
using System.Collections.Generic;

namespace SelbeLix.WAP.Billing.Common.Lanvitor
{
    public class AzureStackQuotaPayLoad
    {
        public List<AzureStackQuotaValue> value { get; set; }

        public AzureStackQuotaPayLoad()
        {
            value = new List<AzureStackQuotaValue>();
        }
    }

    public class AzureStackQuotaValue
    {
        public string unit { get; set; }
        public decimal currentValue { get; set; }
        public decimal limit { get; set; }
        public AzureStackQuotaResourceName name { get; set; }
    }

    public class AzureStackQuotaResourceName
    {
        public string value { get; set; }
        public string localizedValue { get; set; }
    }
}
