/*
 * A usage collection of UsageAggregate items. Its LastId string is the JSON form of an
 * AzureUsageLastId, which the constructor seeds with a window N days back.
 */
namespace SelbeLix.WAP.Billing.Common.Lanvitor
{
    public class AzureUsageRecord : SourceDataCollection<UsageAggregate>
    {
        public AzureUsageLastId AzureLastId { get; set; }

        public override string LastId
        {
            get => AzureLastId?.ToJson();
            set
            {
                // A null assignment is ignored, so the current window is kept.
                if (value != null)
                {
                    AzureLastId = AzureUsageLastId.FromJson(value);
                }
            }
        }

        public AzureUsageRecord(int numberOfDaysOfUsage, int numberOfHoursOfUsage = 1)
        {
            AzureLastId = new AzureUsageLastId(numberOfDaysOfUsage, numberOfHoursOfUsage);
        }
    }
}
