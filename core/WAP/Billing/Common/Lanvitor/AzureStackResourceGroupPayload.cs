/*
 * Wraps a list of resource groups in a value property. The constructor starts that property as an
 * empty list, never null.
 */
using System.Collections.Generic;

namespace SelbeLix.WAP.Billing.Common.Lanvitor
{
    public class AzureStackResourceGroupPayload
    {
        public List<AzureStackResourceGroupValue> value { get; set; }

        public AzureStackResourceGroupPayload()
        {
            value = new List<AzureStackResourceGroupValue>();
        }
    }
}
