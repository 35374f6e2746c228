/*
 * Holds the invoice PDF and billing display settings: header and footer text, company branding,
 * captions for each invoice section, line-item table and credit or fee line, plus tax, currency,
 * proration and CSV date-format switches. The class only stores values; nothing here formats,
 * validates or applies them.
 */
using SelbeLix.WAP.Billing.Common.Contracts;
using Microsoft.Portal.TypeMetadata;

namespace SelbeLix.AzureStack.Billing.Extension.DataModels
{
    [TypeMetadataModel(typeof(InvoicePdfSettingsModel), "BillingExtension.DataModels")]
    public sealed class InvoicePdfSettingsModel
    {
        public string HeaderContent { get; set; }
        public string FooterContent { get; set; }

        /// <summary>
        /// Plain integers; this class attaches no unit or range to InvoiceDueDate or
        /// NotificationEmailDate.
        /// </summary>
        public int InvoiceDueDate { get; set; }
        public int NotificationEmailDate { get; set; }
        public string CompanyLogoPath { get; set; }
        public string CompanyName { get; set; }
        /// <summary>
        /// CompanyLogoPosition is a free string; no allowed set of positions is enforced here.
        /// </summary>
        public string CompanyLogoPosition { get; set; }

        public string InvoiceDisplayName { get; set; }
        public string InvoicePeriodDisplayName { get; set; }

        /// <summary>
        /// Captions for the line-items table, its four columns and the sum row.
        /// </summary>
        public string LineItemsTableDisplayName { get; set; }
        public string LineItemsTableDescriptionColumnName { get; set; }
        public string LineItemsTableQuantityColumnName { get; set; }
        public string LineitemsTableUnitPriceColumnName { get; set; }
        public string LineItemsTableAmountColumnName { get; set; }
        public string LineItemsSumDisplayName { get; set; }

        public string UserDisplayName { get; set; }
        public string SubscriptionDisplayName { get; set; }

        public string NotesDisplayName { get; set; }
        public string Notes { get; set; }

        /// <summary>
        /// Nothing here ties StandardTaxRate to ApplyTax or limits its range.
        /// </summary>
        public bool ApplyTax { get; set; }

        public decimal StandardTaxRate { get; set; }

        public string DefaultCurrencyCode { get; set; }
        public bool ApplyCurrencyCode { get; set; }
        /// <summary>
        /// Two separate proration switches, one for monthly fees in pricing profiles and one for
        /// fixed-fee add-ons.
        /// </summary>
        public bool ProrateMonthlyFeeInPricingProfiles { get; set; }
        public bool ProrateFixedFeeAddOns { get; set; }

        /// <summary>
        /// Date format strings for CSV output, held as given with no check that they are valid
        /// formats.
        /// </summary>
        public string DefaultDateFormatInCsv { get; set; }

        public string DateTimeFormatCsv { get; set; }

        /// <summary>
        /// Captions for the kinds of invoice entries and credits.
        /// </summary>
        public string FixedFeeAddOnDisplayName { get; set; }
        public string ForSubscriptionDisplayName { get; set; }
        public string InstanceIdDisplayName { get; set; }
        public string MrpMinimumMonthlyFeeDisplayName { get; set; }
        public string MinimumMonthlyFeeDisplayName { get; set; }
        public string UnitsDisplayName { get; set; }
        public string PeriodDisplayName { get; set; }
        public string UnitCreditsDisplayName { get; set; }
        public string OneTimeFeeDisplayName { get; set; }
        public string StandardTaxDisplayName { get; set; }
        public string UserCreditsDisplayName { get; set; }
        public string PromotionCreditsDisplayName { get; set; }
        public string ExclusiveCreditsDisplayName { get; set; }

        public string ServiceCatalogDisplayName { get; set; }
    }
}
