/*
 * Lists the keys of the invoice PDF settings: display labels, table column names, layout flags,
 * header, footer and notes text, and image paths. Many of the same names appear as properties of
 * InvoicePdfSettings that CAMigraCustomInvoiceDocument reads, for example InvoiceDisplayName,
 * InvoicePeriodDisplayName, LineItemsSumDisplayName, Notes and FooterContent. Keeping each key and
 * its property spelled alike keeps them easy to match.
 */
namespace SelbeLix.Billing.AppSettings.Utilities
{
    /// <summary>
    /// Keys of the invoice PDF settings. Each value is the name itself.
    /// </summary>
    public static class PdfGenerationAppSettings
    {
        public const string CompanyLogoPath = "CompanyLogoPath";
        public const string CompanyLogoPosition = "CompanyLogoPosition";
        public const string CurrentMonthCostDisplayName = "CurrentMonthCostDisplayName";
        public const string EmailDisplayName = "EmailDisplayName";
        public const string ExclusiveCreditsDisplayName = "ExclusiveCreditsDisplayName";
        public const string FaxDisplayName = "FaxDisplayName";
        public const string FixedFeeAddOnDisplayName = "FixedFeeAddOnDisplayName";
        /// <summary>
        /// CAMigraCustomInvoiceDocument adds the page footer from the FooterContent property only
        /// when it is neither null nor empty. An empty setting therefore produces no footer rather
        /// than a blank one.
        /// </summary>
        public const string FooterContent = "FooterContent";
        public const string ForSubscriptionDisplayName = "ForSubscriptionDisplayName";
        public const string HeaderContent = "HeaderContent";
        public const string InstanceIdDisplayName = "InstanceIdDisplayName";
        /// <summary>
        /// In the custom layout, a null InvoiceDisplayName falls back to "Invoice" as the 16-point
        /// bold title. An empty string is printed as is, giving an empty title line.
        /// </summary>
        public const string InvoiceDisplayName = "InvoiceDisplayName";
        public const string InvoiceGeneratedDateDisplayName = "InvoiceGeneratedDateDisplayName";
        public const string InvoiceIdDisplayName = "InvoiceIdDisplayName";
        public const string InvoicePdfGeneratedDateDisplayName = "InvoicePdfGeneratedDateDisplayName";
        public const string InvoicePeriodDisplayName = "InvoicePeriodDisplayName";
        public const string IsInvoiceLineItemsGroupedPerProvider = "IsInvoiceLineItemsGroupedPerProvider";
        public const string IsInvoicePdfCustomGenerated = "IsInvoicePdfCustomGenerated";
        public const string IsShowPdfGeneratedDateOnFooter = "IsShowPdfGeneratedDateOnFooter";
        public const string IsShowSubscriptionId = "IsShowSubscriptionId";
        public const string IsShowUserName = "IsShowUserName";
        public const string LatePaymentFeeDisplayName = "LatePaymentFeeDisplayName";
        /// <summary>
        /// The custom layout uses LineItemsSumDisplayName as the label of the bold right-aligned
        /// total, defaulting to "Total". The amount beside it comes from GetFinalBillableAmount,
        /// not from adding up the printed rows.
        /// </summary>
        public const string LineItemsSumDisplayName = "LineItemsSumDisplayName";
        public const string LineItemsTableAmountColumnName = "LineItemsTableAmountColumnName";
        public const string LineItemsTableDescriptionColumnName = "LineItemsTableDescriptionColumnName";
        public const string LineItemsTableDisplayName = "LineItemsTableDisplayName";
        public const string LineItemsTableQuantityColumnName = "LineItemsTableQuantityColumnName";
        /// <summary>
        /// The lower-case i in "Lineitems" is part of this key. The InvoicePdfSettings property
        /// read for the unit price column header has the same spelling, so changing one without the
        /// other breaks that match.
        /// </summary>
        public const string LineitemsTableUnitPriceColumnName = "LineitemsTableUnitPriceColumnName";
        public const string MinimumMonthlyFeeDisplayName = "MinimumMonthlyFeeDisplayName";
        public const string MrpMinimumMonthlyFeeDisplayName = "MrpMinimumMonthlyFeeDisplayName";
        /// <summary>
        /// Notes is the text itself and NotesDisplayName is a label. The custom layout prints Notes
        /// under the total, 0.5 cm below it, only when it is not null or empty.
        /// </summary>
        public const string Notes = "Notes";
        public const string NotesDisplayName = "NotesDisplayName";
        public const string OneTimeFeeDisplayName = "OneTimeFeeDisplayName";
        public const string PeriodDisplayName = "PeriodDisplayName";
        public const string PreviousBalanceDisplayName = "PreviousBalanceDisplayName";
        public const string PromotionCreditsDisplayName = "PromotionCreditsDisplayName";
        public const string ProviderFriendlyName = "ProviderFriendlyName";
        public const string ServiceCatalogDisplayName = "ServiceCatalogDisplayName";
        public const string StandardTaxDisplayName = "StandardTaxDisplayName";
        public const string SubscriptionDisplayName = "SubscriptionDisplayName";
        public const string SubscriptionSummaryTableDisplayName = "SubscriptionSummaryTableDisplayName";
        public const string SubscriptionSummaryTableSubscriptionIdColumnName = "SubscriptionSummaryTableSubscriptionIdColumnName";
        public const string SubscriptionSummaryTableSubscriptionNameColumnName = "SubscriptionSummaryTableSubscriptionNameColumnName";
        public const string TelephoneDisplayName = "TelephoneDisplayName";
        public const string TenantBillingDetailsDisplayName = "TenantBillingDetailsDisplayName";
        public const string TierDiscountModelDescriptionDisplayName = "TierDiscountModelDescriptionDisplayName";
        public const string TierDiscountModelDescriptionSetting = "TierDiscountModelDescriptionSetting";
        public const string TierDiscountPEFactorImagePath = "TierDiscountPEFactorImagePath";
        public const string TotalDueDisplayName = "TotalDueDisplayName";
        public const string UnitCreditsDisplayName = "UnitCreditsDisplayName";
        public const string UnitsDisplayName = "UnitsDisplayName";
        public const string UserCreditsDisplayName = "UserCreditsDisplayName";
        public const string UserDisplayName = "UserDisplayName";
    }
}
