/*
 * Holds a tier discount setup: whether tiers count units, a baseline, and the rate list, which
 * starts empty and is neither sorted nor checked here.
 */
using Microsoft.Portal.TypeMetadata;
using System.Collections.Generic;

namespace SelbeLix.AzureStack.Billing.Extension.DataModels
{
    [TypeMetadataModel(typeof(TierDiscountModel), "BillingExtension.DataModels")]
    public sealed class TierDiscountModel
    {
        public bool IsTierBasedOnUnits { get; set; }

        public decimal BaseLine { get; set; }

        public List<TierDiscountRateModel> TierDiscountRate { get; set; }

        public TierDiscountModel()
        {
            TierDiscountRate = new List<TierDiscountRateModel>();
        }
    }
}
