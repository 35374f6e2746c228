/*
 * Groups invoice settings into one model. Most properties carry an AppSettingKey naming their
 * category, and some add a label, a RichTextArea field type, select-box options or help text taken
 * from the constants at the top. Constructors that take a reader pass it to the base class with an
 * isMAS flag, which the one-argument form fixes at false. That form then reads the CSV default
 * date format directly. A block of display-name and flag properties in the middle has no
 * attribute, and the parameterless constructor leaves everything at its default.
 */
using SelbeLix.Billing.AppSettings;
using SelbeLix.WAP.Billing.Common.DataContracts.DynamicUI;
using SelbeLix.WAP.Common;

namespace SelbeLix.WAP.Billing.Common.Settings
{
    /// <summary>
    /// Invoice wording, due-date numbers, tax, currency, proration and CSV formats in one group.
    /// Values come from several categories: InvoicePdf, InvoiceNotifier, UserProfile, TaxRate,
    /// MonthlyFixedFee and CsvCustomSettings.
    /// </summary>
    public class InvoicePdfSettings : BillingSettings, ISettingsGroupModel
    {
        /// <summary>
        /// Kept as const because attribute arguments must be compile-time constants; this HTML
        /// string is passed to AppSettingHelp on ApplyTax, so it holds markup rather than plain
        /// text.
        /// </summary>
        const string ApplyTaxHelpText = "<div>Tax Rate takes effect only when this is checked</div>";
        /// <summary>
        /// Help text for DefaultCurrencyCode, which is a single string; nothing in this class
        /// splits it, so a value such as USD,EUR,GBP is stored whole, commas included.
        /// </summary>
        const string DefaultCurrencyCodeHelpText = "<div>Multiple currency codes can be given seperated by Comma(,). E.G.: USD,EUR,GBP</div>";
        /// <summary>
        /// Comma-separated option list handed to SelectBoxOptions for CompanyLogoPosition, giving
        /// two choices, Left and Right.
        /// </summary>
        const string LogoPositionList = "Left,Right";
        /// <summary>
        /// Help text for ApplyCurrencyCode; the copy to existing profiles that it describes is not
        /// done in this class, which only holds the bool.
        /// </summary>
        const string ApplyCurrencyCodeHelpText = "<div>(Checking this will update the first currency code in the 'DEFAULT CURRENCY CODE' list to all existing user profiles)</div>";
        const string InvoiceGenerationList = "Subscription,User";

        /// <summary>
        /// Header, footer and Notes are the only properties here typed as RichTextArea, so their
        /// values can carry markup rather than plain text.
        /// </summary>
        [AppSettingKey(Category = "InvoicePdf", Label = "Header Content", Type = UIFieldTypeEnum.RichTextArea)]
        public string HeaderContent { get; set; }

        [AppSettingKey(Category = "InvoicePdf", Label = "Footer Content", Type = UIFieldTypeEnum.RichTextArea)]
        public string FooterContent { get; set; }

        /// <summary>
        /// This and NotificationEmailDate are ints, not dates. They are 0 when built without a
        /// reader.
        /// </summary>
        [AppSettingKey(Category = "InvoiceNotifier", Label = "Invoice Due Date (in a given month)")]
        public int InvoiceDueDate { get; set; }

        /// <summary>
        /// An int with no range check, so zero or negative day counts are kept as given.
        /// </summary>
        [AppSettingKey(Category = "InvoiceNotifier", Label = "Number Of days prior to Due Date for sending reminder e-mail")]
        public int NotificationEmailDate { get; set; }

        /// <summary>
        /// A plain string path; nothing here checks that a file exists at it.
        /// </summary>
        [AppSettingKey(Category = "InvoicePdf", Label = "Company Logo Path")]
        public string CompanyLogoPath { get; set; }

        /// <summary>
        /// CompanyName, DefaultCurrencyCode and ApplyCurrencyCode are tagged "UserProfile", not
        /// "InvoicePdf".
        /// </summary>
        [AppSettingKey(Category = "UserProfile")]
        public string CompanyName { get; set; }

        /// <summary>
        /// The only property in this class marked IsMandatory, and the only one limited by
        /// SelectBoxOptions.
        /// </summary>
        [AppSettingKey(Category = "InvoicePdf", Label = "Company Logo Position", IsMandatory = true)]
        [SelectBoxOptions(LogoPositionList)]
        public string CompanyLogoPosition { get; set; }

        /// <summary>
        /// This and the following display-name strings up to NotesDisplayName carry a Label but no
        /// Type setting.
        /// </summary>
        [AppSettingKey(Category = "InvoicePdf", Label = "Invoice Display Name")]
        public string InvoiceDisplayName { get; set; }

        [AppSettingKey(Category = "InvoicePdf", Label = "Invoice Period Display Name")]
        public string InvoicePeriodDisplayName { get; set; }

        [AppSettingKey(Category = "InvoicePdf", Label = "Line Items Table Display Name")]
        public string LineItemsTableDisplayName { get; set; }

        [AppSettingKey(Category = "InvoicePdf", Label = "Line Items Table Description Column Name")]
        public string LineItemsTableDescriptionColumnName { get; set; }

        [AppSettingKey(Category = "InvoicePdf", Label = "Line Items Table Quantity Column Name")]
        public string LineItemsTableQuantityColumnName { get; set; }

        [AppSettingKey(Category = "InvoicePdf", Label = "Line Items Table Unit Price Column Name")]
        public string LineitemsTableUnitPriceColumnName { get; set; }

        [AppSettingKey(Category = "InvoicePdf", Label = "Line Items Table Amount Column Name")]
        public string LineItemsTableAmountColumnName { get; set; }

        [AppSettingKey(Category = "InvoicePdf", Label = "Line Items Sum Display Name")]
        public string LineItemsSumDisplayName { get; set; }

        [AppSettingKey(Category = "InvoicePdf", Label = "User Display Name")]
        public string UserDisplayName { get; set; }

        [AppSettingKey(Category = "InvoicePdf", Label = "Subscription Display Name")]
        public string SubscriptionDisplayName { get; set; }

        [AppSettingKey(Category = "InvoicePdf", Label = "Notes Display Name")]
        public string NotesDisplayName { get; set; }

        [AppSettingKey(Category = "InvoicePdf", Label = "Notes", Type = UIFieldTypeEnum.RichTextArea)]
        public string Notes { get; set; }

        /// <summary>
        /// This flag and ProviderFriendlyName carry a category but no Label, unlike the labelled
        /// fields above.
        /// </summary>
        [AppSettingKey(Category = "InvoicePdf")]
        public bool IsInvoiceLineItemsGroupedPerProvider { get; set; }

        /// <summary>
        /// A plain string; nothing in this class ties it to the grouping flag above.
        /// </summary>
        [AppSettingKey(Category = "InvoicePdf")]
        public string ProviderFriendlyName { get; set; }

        /// <summary>
        /// Tax is switched separately from the rate, so a nonzero StandardTaxRate can be set while
        /// ApplyTax is false.
        /// </summary>
        [AppSettingKey(Category = "TaxRate", Label = "Apply Tax?")]
        [AppSettingHelp(ApplyTaxHelpText)]
        public bool ApplyTax { get; set; }

        /// <summary>
        /// No range is enforced on this value.
        /// </summary>
        [AppSettingKey(Category = "TaxRate", Label = "Tax Rate (in %)")]
        public decimal StandardTaxRate { get; set; }

        /// <summary>
        /// Holds the whole comma-separated list as one string; ApplyCurrencyCode's help text refers
        /// to its first entry, for example USD in USD,EUR,GBP.
        /// </summary>
        [AppSettingKey(Category = "UserProfile", Label = "Default Currency Code")]
        [AppSettingHelp(DefaultCurrencyCodeHelpText)]
        public string DefaultCurrencyCode { get; set; }

        /// <summary>
        /// Only a stored bool; setting it true changes no profile from within this class.
        /// </summary>
        [AppSettingKey(Category = "UserProfile", Label = "Update Currency Code For Existing Users?")]
        [AppSettingHelp(ApplyCurrencyCodeHelpText)]
        public bool ApplyCurrencyCode { get; set; }

        /// <summary>
        /// This and ProrateFixedFeeAddOns are independent bools under MonthlyFixedFee, so either
        /// proration can be on while the other is off.
        /// </summary>
        [AppSettingKey(Category = "MonthlyFixedFee", Label = "Prorate Monthly Fixed Fee in Pricing Profiles?")]
        public bool ProrateMonthlyFeeInPricingProfiles { get; set; }

        [AppSettingKey(Category = "MonthlyFixedFee", Label = "Prorate Fixed Fee Add-ons?")]
        public bool ProrateFixedFeeAddOns { get; set; }

        /// <summary>
        /// Also set explicitly by the one-argument constructor from the same category and key,
        /// CsvCustomSettings and DefaultDateFormatInCsv.
        /// </summary>
        [AppSettingKey(Category = "CsvCustomSettings")]
        public string DefaultDateFormatInCsv { get; set; }

        /// <summary>
        /// Unlike DefaultDateFormatInCsv, this format has no explicit read in any constructor.
        /// </summary>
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

        /// <summary>
        /// These and FixedFeeAddOnDisplayName above carry only a category, with no Label.
        /// </summary>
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
           // Get takes a category and then a key, and whatever string it returns, null included,
           // is assigned as is. A null reader makes this line throw NullReferenceException.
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
