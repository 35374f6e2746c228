/*
 * Computes a tax rate and tax amount for a total cost from the "TaxRate" application settings
 * group.
 */
using SelbeLix.WAP.Billing.Common;
using System.Linq;

namespace SelbeLix.WAP.Billing.Persistence.Sql.Logic
{
    class TaxRateInfo
    {
        public decimal TaxRate { get; set; }
        public decimal TaxAmount { get; set; }

        public static TaxRateInfo ComputeTax(ISelbeLixBillingRepository db, decimal totalCost, bool isStandardTaxRateApplicable)
        {
            var taxSettings = db.GetAppSettings("TaxRate");
            var standardTaxRateSetting = taxSettings.FirstOrDefault(x => x.Key == "StandardTaxRate");
            // If there is no ApplyTax entry, the null-conditional and ?? give false, so no tax is
            // charged.
            var applyTax = taxSettings.FirstOrDefault(x => x.Key == "ApplyTax")?.Value.TryParseBool(false) ?? false;
            decimal setTaxRate = 0m;
            decimal taxAmount = 0m;
            // If tax is off, not applicable, or the cost is zero or negative, both returned values
            // stay 0.
            if (applyTax && isStandardTaxRateApplicable && totalCost > 0)
            {
                if (standardTaxRateSetting != null)
                {
                    setTaxRate = standardTaxRateSetting.Value.TryParseDecimal(0m);                    
                }
                // If the StandardTaxRate entry is missing, the rate stays 0, so the amount is 0.
                // For example, a cost of 200 at a rate of 7.5 gives 200 * 7.5 / 100 = 15.
                taxAmount = totalCost * setTaxRate / 100;
            }
            return new TaxRateInfo()
            {
                TaxRate = setTaxRate,
                TaxAmount = taxAmount
            };
        }
    }
}
