/*
 * One response page: a list of AzureUtilizationRecord items and a nextLink string.
 */
using Microsoft.Store.PartnerCenter.Models.Utilizations;
using System.Collections.Generic;

namespace SelbeLix.WAP.Billing.Common.Lanvitor
{
    public class CspUsagePayload
    {
        public List<AzureUtilizationRecord> value { get; set; }

        public string nextLink { get; set; }
    }
}
