using SelbeLix.WAP.Common;

namespace SelbeLix.WAP.Billing.Common.Settings
{
    /// <summary>
    /// Invoice wording, due-date numbers, tax, currency, proration and CSV formats in one group.
    /// Values come from several categories: InvoicePdf, InvoiceNotifier, UserProfile, TaxRate,
    /// MonthlyFixedFee and CsvCustomSettings.
    /// </summary>
    public class InvoicePdfSettings : BillingSettings
    {
        [AppSettingKey(Category = "InvoicePdf")]
        public string HeaderContent { get; set; }

        [AppSettingKey(Category = "InvoicePdf")]
        public string FooterContent { get; set; }

        /// <summary>
        /// This and NotificationEmailDate are ints, not dates. They are 0 when built without a
        /// reader.
        /// </summary>
        [AppSettingKey(Category = "InvoiceNotifier")]
        public int InvoiceDueDate { get; set; }

        [AppSettingKey(Category = "InvoiceNotifier")]
        public int NotificationEmailDate { get; set; }

        [AppSettingKey(Category = "InvoicePdf")]
        public string CompanyLogoPath { get; set; }

        /// <summary>
        /// CompanyName, DefaultCurrencyCode and ApplyCurrencyCode are tagged "UserProfile", not
        /// "InvoicePdf".
        /// </summary>
        [AppSettingKey(Category = "UserProfile")]
        public string CompanyName { get; set; }

        [AppSettingKey(Category = "InvoicePdf")]
        public string CompanyLogoPosition { get; set; }

        [AppSettingKey(Category = "InvoicePdf")]
        public string InvoiceDisplayName { get; set; }

        [AppSettingKey(Category = "InvoicePdf")]
        public string InvoicePeriodDisplayName { get; set; }

        [AppSettingKey(Category = "InvoicePdf")]
        public string LineItemsTableDisplayName { get; set; }

        [AppSettingKey(Category = "InvoicePdf")]
        public string LineItemsTableDescriptionColumnName { get; set; }

        [AppSettingKey(Category = "InvoicePdf")]
        public string LineItemsTableQuantityColumnName { get; set; }

        [AppSettingKey(Category = "InvoicePdf")]
        public string LineitemsTableUnitPriceColumnName { get; set; }

        [AppSettingKey(Category = "InvoicePdf")]
        public string LineItemsTableAmountColumnName { get; set; }

        [AppSettingKey(Category = "InvoicePdf")]
        public string LineItemsSumDisplayName { get; set; }

        [AppSettingKey(Category = "InvoicePdf")]
        public string UserDisplayName { get; set; }

        [AppSettingKey(Category = "InvoicePdf")]
        public string SubscriptionDisplayName { get; set; }

        [AppSettingKey(Category = "InvoicePdf")]
        public string NotesDisplayName { get; set; }

        [AppSettingKey(Category = "InvoicePdf")]
        public string Notes { get; set; }

        [AppSettingKey(Category = "InvoicePdf")]
        public bool IsInvoiceLineItemsGroupedPerProvider { get; set; }

        [AppSettingKey(Category = "InvoicePdf")]
        public string ProviderFriendlyName { get; set; }

        /// <summary>
        /// Tax is switched separately from the rate, so a nonzero StandardTaxRate can be set while
        /// ApplyTax is false.
        /// </summary>
        [AppSettingKey(Category = "TaxRate")]
        public bool ApplyTax { get; set; }

        /// <summary>
        /// No range is enforced on this value.
        /// </summary>
        [AppSettingKey(Category = "TaxRate")]
        public decimal StandardTaxRate { get; set; }

        [AppSettingKey(Category = "UserProfile")]
        public string DefaultCurrencyCode { get; set; }

        [AppSettingKey(Category = "UserProfile")]
        public bool ApplyCurrencyCode { get; set; }

        [AppSettingKey(Category = "MonthlyFixedFee")]
        public bool ProrateMonthlyFeeInPricingProfiles { get; set; }

        [AppSettingKey(Category = "MonthlyFixedFee")]
        public bool ProrateFixedFeeAddOns { get; set; }

        [AppSettingKey(Category = "CsvCustomSettings")]
        public string DefaultDateFormatInCsv { get; set; }

        [AppSettingKey(Category = "CsvCustomSettings")]
        public string DateTimeFormatCsv { get; set; }

        /// <summary>
        /// From here through EmailDisplayName, properties carry no AppSettingKey, so they have no
        /// category tag.
        /// </summary>
        public string InvoicePdfGeneratedDateDisplayName { get; set; }

        public string InvoiceGeneratedDateDisplayName { get; set; }

        public string InvoiceIdDisplayName { get; set; }

        public bool IsShowUserName { get; set; }

        public bool IsShowSubscriptionId { get; set; }

        public bool IsShowPdfGeneratedDateOnFooter { get; set; }

        public string PreviousBalanceDisplayName { get; set; }

        public string LatePaymentFeeDisplayName { get; set; }

        public string CurrentMonthCostDisplayName { get; set; }

        public string TotalDueDisplayName { get; set; }

        public string TierDiscountModelDescriptionDisplayName { get; set; }

        public string TierDiscountModelDescriptionSetting { get; set; }

        public string TierDiscountPEFactorImagePath { get; set; }

        public bool IsInvoicePdfCustomGenerated { get; set; }

        public string SubscriptionSummaryTableDisplayName { get; set; }

        public string SubscriptionSummaryTableSubscriptionIdColumnName { get; set; }

        public string SubscriptionSummaryTableSubscriptionNameColumnName { get; set; }

        public string TenantBillingDetailsDisplayName { get; set; }

        public string TelephoneDisplayName { get; set; }

        public string FaxDisplayName { get; set; }

        public string EmailDisplayName { get; set; }

        /// <summary>
        /// Tagging resumes here. Everything that follows uses the "InvoicePdf" category.
        /// </summary>
        [AppSettingKey(Category = "InvoicePdf")]
        public string FixedFeeAddOnDisplayName { get; set; }

        [AppSettingKey(Category = "InvoicePdf")]
        public string ForSubscriptionDisplayName { get; set; }

        [AppSettingKey(Category = "InvoicePdf")]
        public string InstanceIdDisplayName { get; set; }

        [AppSettingKey(Category = "InvoicePdf")]
        public string MrpMinimumMonthlyFeeDisplayName { get; set; }

        [AppSettingKey(Category = "InvoicePdf")]
        public string MinimumMonthlyFeeDisplayName { get; set; }

        [AppSettingKey(Category = "InvoicePdf")]
        public string UnitsDisplayName { get; set; }

        [AppSettingKey(Category = "InvoicePdf")]
        public string PeriodDisplayName { get; set; }

        [AppSettingKey(Category = "InvoicePdf")]
        public string UnitCreditsDisplayName { get; set; }

        [AppSettingKey(Category = "InvoicePdf")]
        public string OneTimeFeeDisplayName { get; set; }

        [AppSettingKey(Category = "InvoicePdf")]
        public string StandardTaxDisplayName { get; set; }

        [AppSettingKey(Category = "InvoicePdf")]
        public string UserCreditsDisplayName { get; set; }

        [AppSettingKey(Category = "InvoicePdf")]
        public string PromotionCreditsDisplayName { get; set; }

        [AppSettingKey(Category = "InvoicePdf")]
        public string ExclusiveCreditsDisplayName { get; set; }

        [AppSettingKey(Category = "InvoicePdf")]
        public string ServiceCatalogDisplayName { get; set; }

        /// <summary>
        /// Runs after the base constructor, so this explicit read of DefaultDateFormatInCsv takes
        /// the place of any value the base set for it.
        /// </summary>
        public InvoicePdfSettings(ISettingsReader sr) : base(sr, false)
        {
           DefaultDateFormatInCsv = sr.Get("CsvCustomSettings", "DefaultDateFormatInCsv");
        }

        /// <summary>
        /// This form does not repeat the explicit CSV date-format read done by the one-argument
        /// form.
        /// </summary>
        public InvoicePdfSettings(ISettingsReader sr, bool isMAS) : base(sr, isMAS)
        {
        }

        /// <summary>
        /// Takes no reader, so strings stay null, numbers stay 0 and flags stay false.
        /// </summary>
        public InvoicePdfSettings()
        {

        }
    }
}
