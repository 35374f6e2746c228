/*
 * Uses the same LastId scheme as AzureUsageRecord, but for AzureUtilizationRecord data. The getter
 * serializes AzureLastId to JSON, and the setter parses it back while ignoring null.
 */
using Microsoft.Store.PartnerCenter.Models.Utilizations;

namespace SelbeLix.WAP.Billing.Common.Lanvitor
{
    public class CspUsageRecord : SourceDataCollection<AzureUtilizationRecord>
    {
        public AzureUsageLastId AzureLastId { get; set; }

        public override string LastId
        {
            get => AzureLastId?.ToJson();
            set
            {
                if (value != null)
                {
                    AzureLastId = AzureUsageLastId.FromJson(value);
                }
            }
        }

        /// <summary>
        /// Seeds the window from today's UTC date minus the given number of days.
        /// </summary>
        public CspUsageRecord(int numberOfDaysOfUsage, int numberOfHoursOfUsage = 1)
        {
            AzureLastId = new AzureUsageLastId(numberOfDaysOfUsage, numberOfHoursOfUsage);
        }
    }
}
