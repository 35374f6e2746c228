/*
 * Gathers several kinds of settings into one group, so its properties span five AppSettingKey
 * categories rather than one. These are invoice PDF layout and wording, due-date reminders, tax,
 * default currency and fixed-fee proration. String properties hold display labels and rich text
 * for the invoice, numeric ones hold day counts and a percentage, and booleans switch tax,
 * currency propagation and proration on or off. The constants feed help text and select options to
 * the attributes.
 */
using SelbeLix.WAP.Billing.Common.DataContracts.DynamicUI;
using SelbeLix.WAP.Billing.Common.Settings;

namespace SelbeLix.Billing.AppSettings.Model
{
    public class InvoicePdfSettings : BaseSettingsGroupModel
    {
        const string ApplyTaxHelpText = "<div>Tax Rate takes effect only when this is checked</div>";
        const string DefaultCurrencyCodeHelpText = "<div>Multiple currency codes can be given seperated by Comma(,). E.G.: USD,EUR,GBP</div>";
        /// <summary>
        /// Two logo positions, passed to SelectBoxOptions on CompanyLogoPosition, which is the only
        /// mandatory property in this group.
        /// </summary>
        const string LogoPositionList = "Left,Right";
        const string ApplyCurrencyCodeHelpText = "<div>(Checking this will update the first currency code in the 'DEFAULT CURRENCY CODE' list to all existing user profiles)</div>";
        const string InvoiceGenerationList = "Subscription,User";
        
        /// <summary>
        /// Type = RichTextArea is set only on HeaderContent, FooterContent and Notes; every other
        /// property leaves Type unset.
        /// </summary>
        [AppSettingKey(Category = "InvoicePdf", Label = "Header Content", Type = UIFieldTypeEnum.RichTextArea)]
        public string HeaderContent { get; set; }

        [AppSettingKey(Category = "InvoicePdf", Label = "Footer Content", Type = UIFieldTypeEnum.RichTextArea)]
        public string FooterContent { get; set; }

        /// <summary>
        /// A plain int whose label reads it as a day of the month, but no bound such as 1 to 31 is
        /// enforced in this class.
        /// </summary>
        [AppSettingKey(Category = "InvoiceNotifier", Label = "Invoice Due Date (in a given month)")]
        public int InvoiceDueDate { get; set; }

        /// <summary>
        /// Counted in days before InvoiceDueDate, per its label. With a due day of 15 and a value
        /// of 3, the reminder would fall on day 12.
        /// </summary>
        [AppSettingKey(Category = "InvoiceNotifier", Label = "Number Of days prior to Due Date for sending reminder e-mail")]
        public int NotificationEmailDate { get; set; }

        [AppSettingKey(Category = "InvoicePdf", Label = "Company Logo Path")]
        public string CompanyLogoPath { get; set; }
        
        [AppSettingKey(Category = "InvoicePdf", Label = "Company Logo Position", IsMandatory = true)]
        [SelectBoxOptions(LogoPositionList)]
        public string CompanyLogoPosition { get; set; }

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

        [AppSettingKey(Category = "TaxRate", Label = "Apply Tax?")]
        [AppSettingHelp(ApplyTaxHelpText)]
        public bool ApplyTax { get; set; }

        /// <summary>
        /// A decimal percentage per its label, so a value of 7.5 means 7.5 % rather than 0.075.
        /// According to the ApplyTax help text, it only takes effect when that flag is set.
        /// </summary>
        [AppSettingKey(Category = "TaxRate", Label = "Tax Rate (in %)")]
        public decimal StandardTaxRate { get; set; }

        /// <summary>
        /// A single string that may hold several comma-separated codes, and nothing in this class
        /// splits it. With "EUR,USD", the ApplyCurrencyCode help text says EUR is the code applied
        /// to existing profiles.
        /// </summary>
        [AppSettingKey(Category = "UserProfile", Label = "Default Currency Code")]
        [AppSettingHelp(DefaultCurrencyCodeHelpText)]
        public string DefaultCurrencyCode { get; set; }

        [AppSettingKey(Category = "UserProfile", Label = "Update Currency Code For Existing Users?")]
        [AppSettingHelp(ApplyCurrencyCodeHelpText)]
        public bool ApplyCurrencyCode { get; set; }

        /// <summary>
        /// Two independent switches in category MonthlyFixedFee: one for pricing-profile fees and
        /// one for fixed-fee add-ons.
        /// </summary>
        [AppSettingKey(Category = "MonthlyFixedFee", Label = "Prorate Monthly Fixed Fee in Pricing Profiles?")]
        public bool ProrateMonthlyFeeInPricingProfiles { get; set; }

        [AppSettingKey(Category = "MonthlyFixedFee", Label = "Prorate Fixed Fee Add-ons?")]
        public bool ProrateFixedFeeAddOns { get; set; }
    }
}
