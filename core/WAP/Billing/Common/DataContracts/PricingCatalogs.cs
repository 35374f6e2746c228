/*
 * Holds what a catalog page shows: view and theme options, plan catalogs, add-ons, the
 * terms-of-service link, and the global tax and minimum monthly fee settings.
 */
namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    using Microsoft.WindowsAzure.Server.Management;
    using System.Collections.Generic;

    /// <summary>
    /// PricingCatalog Model
    /// </summary>
    public class PricingCatalogs
    {
        public string ViewOptions { get; set; }
        public string CatalogsTheme { get; set; }
        
        public List<PricingCatalog> Catalogs { get; set; }

        public List<PlanAddOn> AddOns { get; set; }

        public string TermsOfServiceURL { get; set; }

        //Global Tax and Minimum Monthly Fee Settings
        public bool IsGlobalTaxSettingOn { get; set; }
        /// <summary>
        /// The tax rate is held as text, not as a number.
        /// </summary>
        public string TaxRate { get; set; }
        public bool IsMinimumMonthlyFeeApplicable { get; set; }
        public decimal MinimumMonthlyFee { get; set; }

        /// <summary>
        /// Only Catalogs is created here; AddOns stays null until it is set.
        /// </summary>
        public PricingCatalogs()
        {
            Catalogs = new List<PricingCatalog>();
        }
    }
}
