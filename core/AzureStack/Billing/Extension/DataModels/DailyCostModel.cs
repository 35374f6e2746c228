/*
 * Cost for one day of a period, extending DailyCostSummaryOut with a day number and amount
 * supplied through its only constructor.
 */
using SelbeLix.WAP.Billing.Common.DataContracts;

namespace SelbeLix.AzureStack.Billing.Extension.DataModels
{
    public class DailyCostModel : DailyCostSummaryOut
    {
        public int Day { get; set; }
        public decimal DailyCost { get; set; }

        public DailyCostModel(int day, decimal dailyCost)
        {
            Day = day;
            DailyCost = dailyCost;
        }
    }
}
