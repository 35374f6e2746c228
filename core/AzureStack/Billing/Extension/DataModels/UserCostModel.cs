using System.Collections.Generic;

namespace SelbeLix.AzureStack.Billing.Extension.DataModels
{
    public class UserCostModel
    {
        /// <summary>
        /// Gets or sets the userId of the user
        /// </summary>        
        public string UserId { get; set; }

        /// <summary>
        /// Gets or sets the usage cost of the user
        /// </summary>
        public decimal UsageCost { get; set; }

        /// <summary>
        /// Copies a dictionary entry, so UserId comes from the key and UsageCost from the value.
        /// </summary>
        public UserCostModel(KeyValuePair<string, decimal> userCost)
        {
            UserId = userCost.Key;
            UsageCost = userCost.Value;
        }
    }
}
