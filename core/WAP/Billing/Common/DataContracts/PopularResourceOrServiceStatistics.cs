/*
 * One display name's instance count and usage. OverallUsageString formats the usage to two
 * decimals with a percent sign, so 12.3 gives "12.30 %".
 */
namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    public class PopularResourceOrServiceStatistics
    {
        public string DisplayName { get; set; }
        public int InstanceCount { get; set; }
        public decimal OverallUsage { get; set; }
        public string OverallUsageString { get { return OverallUsage.ToString("0.00") + " %"; } }
    }
}
