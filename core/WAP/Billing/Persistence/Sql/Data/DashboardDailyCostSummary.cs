/*
 * Row of the DashboardDailyCostSummary table giving a cost per day for the span from StartTime to
 * EndTime, with a display currency symbol and an ISO currency code stored side by side.
 */
using SelbeLix.WAP.Billing.Common.Contracts;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
namespace SelbeLix.WAP.Billing.Persistence.Sql.Data
{
    [Table("DashboardDailyCostSummary")]
    public class DashboardDailyCostSummary : IDashboardDailyCostSummary
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long Id { get; set; }
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public string CurrencySymbol { get; set; }
        public string ISOCurrencySymbol { get; set; }
        public decimal CostPerDay { get; set; }
    }
}
