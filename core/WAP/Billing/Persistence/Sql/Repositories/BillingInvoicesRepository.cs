/*
 * Reads and edits billing invoices, their line items and send data through one shared
 * BillingDbContext, and turns invoices into the rows shown on an invoice PDF or edit view.
 * GetInvoiceById loads an invoice and builds its rows either one per stored line item or summed
 * per provider, using app settings on the context for grouping flags, labels and date formats. The
 * multi-line Name that GetInvoiceLineItems writes is the same text UpdateBillingInvoiceLineItem
 * later splits back into description, quantity and units. The write methods change, add or remove
 * tracked entities on the context and none of them saves, so the caller must persist the changes.
 */
using System;
namespace SelbeLix.WAP.Billing.Persistence.Sql.Repositories
{
    using Payment.Contracts.DataContracts;
    using System.Collections.Generic;
    using System.Data.Entity;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Text;
    using WAP.Billing.Common;
    using WAP.Billing.Common.Contracts;
    using WAP.Billing.Common.DataContracts;

    public class BillingInvoicesRepository
    {
        /// <summary>
        /// Concrete context used for every query and change here; the helper repositories are built
        /// on the same instance, so they all see one set of tracked entities.
        /// </summary>
        private readonly BillingDbContext db;

        /// <summary>
        /// The cast throws InvalidCastException unless the supplied repository is a
        /// BillingDbContext, so only that implementation can be passed in.
        /// </summary>
        public BillingInvoicesRepository(ISelbeLixBillingRepository db)
        {
            this.db = (BillingDbContext)db;

            this.resourceUtilizationRepository = new ResourceUtilizationRepository(db);
            this.billingProfilesRepository = new BillingProfilesRepository(db);
        }

        /// <summary>
        /// Used only by GetGroupedLineItems to count resources for the "selbelix-vconnect" provider
        /// row.
        /// </summary>
        private readonly ResourceUtilizationRepository resourceUtilizationRepository;
        /// <summary>
        /// Used by GetInvoiceById to replace the invoice's AccountUserId with the mapped billing
        /// profile id when one exists.
        /// </summary>
        private readonly BillingProfilesRepository billingProfilesRepository;

        /// <summary>
        /// Loads every invoice with its SendData eagerly, so callers can read send information
        /// after the query without further database calls.
        /// </summary>
        public IList<IBillingInvoiceData> GetAllBillingInvoices()
        {
            return this.db.BillingInvoices
                .Include("SendData")
                .ToList<IBillingInvoiceData>();
        }

        /// <summary>
        /// Returns null when no invoice has the id, and throws if more than one matches; LineItems
        /// is loaded in the same query.
        /// </summary>
        public IBillingInvoiceData GetBillingInvoice(long invoiceId)
        {
            return this.db.BillingInvoices
                .Include("LineItems")
                .SingleOrDefault(i => i.Id == invoiceId);
        }

        /// <summary>
        /// Gets the invoice by id.
        /// </summary>
        /// <param name="invoiceId">The invoice id.</param>
        /// <returns>Return a billing invoice contract.</returns>
        public BillingInvoiceOut GetInvoiceById(long invoiceId, bool isInvoiceLineItemsGroupedPerRP)
        {
            // Expects the invoice to exist, since its properties are read straight away.
            var billingInvoice = this.GetBillingInvoice(invoiceId);
            BillingInvoiceOut invoice = new BillingInvoiceOut(billingInvoice, billingInvoice.InvoiceSendData, true);
            List<CustomerInvoiceLineItem> invoiceLineItems = new List<CustomerInvoiceLineItem>();
            // A missing setting or a missing value gives false here, so per-provider grouping is
            // off unless the setting is configured.
            var app = db.GetAppSetting("InvoicePdf", "IsInvoiceLineItemsGroupedPerProvider");
            bool isInvoiceLineItemsGroupedPerProvider = app?.Value.TryParseBool(false) ?? false;
            
            // Falls back to the invoice's own AccountUserId when no billing profile is mapped to
            // the subscription.
            invoice.AccountUserId = this.billingProfilesRepository.GetMappedBillingProfileIdForSubscription(invoice.Subscription_Id) ?? invoice.AccountUserId;
            // The provider setting is checked first and leads to the plain per-item rows, the same
            // as the final branch; only when it is off does the caller's flag select the summed
            // per-provider rows.
            if (isInvoiceLineItemsGroupedPerProvider)
            {
                invoiceLineItems.AddRange(this.GetInvoiceLineItems(billingInvoice.InvoiceLineItems.ToList()));
            }
            else if (isInvoiceLineItemsGroupedPerRP)
            {
                invoiceLineItems.AddRange(this.GetGroupedLineItems(billingInvoice.InvoiceLineItems.ToList(), invoiceId, billingInvoice.SubscriptionId, billingInvoice.InvoiceStartTime.GetDateTimeAtThisMonth()));
            }
            else
            {
                invoiceLineItems.AddRange(this.GetInvoiceLineItems(billingInvoice.InvoiceLineItems.ToList()));
            }

            invoice.CustomerLineItems = invoiceLineItems;
            return invoice;
        }

        /// <summary>
        /// This method prepares the Invoice LineItems to be displayed in Pdf.
        /// Returns CustomerInvoiceLineItems which include one entry per provider for the subscription in that Month.
        /// </summary>
        /// <param name="subscriptionId">Subscription for which Invoice is being generated</param>
        /// <param name="invoiceStartTime">Invoice StartTime</param>
        /// <returns></returns>
        private List<CustomerInvoiceLineItem> GetGroupedLineItems(List<IBillingInvoiceLineItemData> invoiceLineItems, long invoiceId, string subscriptionId, DateTime invoiceStartTime)
        {
            // Builds one summed row per provider, with the billing, tax and credit items either
            // summed per provider too or listed one by one after those rows, depending on a
            // setting.
            List<CustomerInvoiceLineItem> customerInvoiceLineItem = new List<CustomerInvoiceLineItem>();

            var app = this.db.GetAppSetting("InvoiceMonthlyDataGenerator", "IsGroupInvoiceLineItemForBilling");
            bool isGroupInvoiceLineItemForBilling = app?.Value.TryParseBool(false) ?? false;

            List<string> resourceProviders = new List<string>();
            if (isGroupInvoiceLineItemForBilling)
            {
                // With the setting on, every provider, including "selbelix-billing", "Tax" and
                // "UserCredits", is collapsed into one summed row.
                resourceProviders = invoiceLineItems.Select(i => i.Provider).Distinct().ToList();
            }
            else
            {
                // With the setting off, these three providers are left out here and each of their
                // items gets its own row in the loop further down.
                resourceProviders = invoiceLineItems.Where(i => i.Provider != "selbelix-billing" &&
                                                                i.Provider != "Tax" && i.Provider != "UserCredits").Select(i => i.Provider).Distinct().ToList();
            }

            foreach (string provider in resourceProviders)
            {
                var invLineItem = invoiceLineItems.Where(i => i.Provider == provider).ToList();

                // The count is fetched for every provider but is used only for
                // "selbelix-vconnect", whose Quantity becomes this resource count instead of the
                // sum of stored quantities.
                long quantity = this.resourceUtilizationRepository.GetResourceCountForSubscription(subscriptionId, provider, "Virtual Machines", invoiceStartTime);

                // Quantities, unit prices and amounts are added across the provider's items: items
                // with UnitPrice 2 and 3 and Amount 10 and 15 give one row with UnitPrice 5 and
                // Amount 25, named by the upper-cased provider.
                CustomerInvoiceLineItem invoicesPerProvider = new CustomerInvoiceLineItem { Name = provider.ToUpperInvariant(), Quantity = provider.Equals("selbelix-vconnect") ? quantity : invLineItem.Sum(s => s.Quantity), UnitPrice = invLineItem.Sum(s => s.UnitPrice), Amount = invLineItem.Sum(s => s.Amount) };
                customerInvoiceLineItem.Add(invoicesPerProvider);
            }

            if (!isGroupInvoiceLineItemForBilling)
            {
                // These rows come after all provider rows and take their name from the item's
                // upper-cased Description, not the provider, so each tax or credit line stays
                // visible.
                foreach (var item in invoiceLineItems.Where(i => i.Provider == "selbelix-billing" || i.Provider == "Tax" || i.Provider == "UserCredits").ToList())
                {
                    CustomerInvoiceLineItem invoicesPerProvider = new CustomerInvoiceLineItem { Name = item.Description.ToUpperInvariant(), Quantity = item.Quantity, UnitPrice = item.UnitPrice, Amount = item.Amount };
                    customerInvoiceLineItem.Add(invoicesPerProvider);
                }
            }

            return customerInvoiceLineItem;
        }

        /// <summary>
        /// Prepares the data to be shown on the UI. Handles the special case for billing line items without units.
        /// </summary>
        /// <param name="billingInvoiceLineItems">Minute aggregates for the month, alongwith billing line items.</param>
        /// <returns>Returns the InvoiceLineItems for both minute aggregates as well as billing entries. Billing entries are shown differently 
        /// because they do not have quantity.</returns>
        private List<CustomerInvoiceLineItem> GetInvoiceLineItems(List<IBillingInvoiceLineItemData> billingInvoiceLineItems)
        {
            List<CustomerInvoiceLineItem> customerInvoiceLineItem = new List<CustomerInvoiceLineItem>();
            // When a label setting is missing, the setting key itself is used as the label text.
            var unitDisplayName = this.db.GetAppSetting("InvoicePdf", "UnitsDisplayName")?.Value ?? "UnitsDisplayName";
            var periodDisplayName = this.db.GetAppSetting("InvoicePdf", "PeriodDisplayName")?.Value ?? "PeriodDisplayName";

            foreach (var lineItem in billingInvoiceLineItems)
            {
                CustomerInvoiceLineItem invoiceLineItem = new CustomerInvoiceLineItem { Quantity = lineItem.Quantity, QuantityUnits = lineItem.Units, UnitPrice = lineItem.UnitPrice, Amount = lineItem.Amount, Provider = lineItem.Provider };
                var desc = lineItem.Description;

                // Reformatting the format for Quantity and Time 
                var defaultFormat = this.db.GetAppSetting("CsvCustomSettings", "DefaultDateFormatInCsv")?.Value ?? string.Empty;
                // Only items with Units get the three-line name; items without units keep their
                // plain Description as Name.
                if (!string.IsNullOrEmpty(lineItem.Units))
                {
                    desc = string.Empty;

                    // StartTime and EndTime must both have values for items with units, because
                    // .Value throws InvalidOperationException on a null.
                    var period = lineItem.StartTime.Value.ToString(defaultFormat) + " - " + lineItem.EndTime.Value.ToString(defaultFormat);
                    StringBuilder sb = new StringBuilder();
                    sb.AppendLine(lineItem.Description);
                    // For Description "Storage", Quantity 5 and Units "GB", with no label
                    // settings, the name reads "Storage", then "UnitsDisplayName: 5 GB", then
                    // "PeriodDisplayName: start - end", each followed by a line break;
                    // UpdateBillingInvoiceLineItem parses exactly this shape.
                    var units = $"{unitDisplayName}: {lineItem.Quantity} {lineItem.Units}";
                    sb.AppendLine(units);
                    sb.AppendLine(periodDisplayName + ": " + period);

                    desc = sb.ToString();
                }

                invoiceLineItem.Name = desc;
                customerInvoiceLineItem.Add(invoiceLineItem);
            }

            return customerInvoiceLineItem;
        }

        /// <summary>
        /// The filter stays a query over the context and runs only when the result is enumerated,
        /// so the context must still be alive at that point.
        /// </summary>
        public IEnumerable<IBillingInvoiceData> GetBillingInvoices(Expression<Func<IBillingInvoiceData, bool>> filter)
        {
            return this.db.BillingInvoices
                .Include("SendData")
                .Where(filter);
        }

        /// <summary>
        /// Approves a single invoice.
        /// </summary>
        /// <param name="invoiceId">Id of the invoice to approve.</param>
        public void ApproveInvoice(long invoiceId)
        {
            // Single throws when the id is not found; the status change is only tracked until the
            // caller saves.
            this.db.BillingInvoices
                .Single(i => i.Id == invoiceId)
                .ProcessingStatus = InvoiceProcessingStatusEnum.Validated;
        }

        /// <summary>
        /// Approves a multiple invoice.
        /// </summary>
        /// <param name="invoiceIds">Id's of the invoice to approve.</param>
        public void ApproveInvoices(long[] invoiceIds)
        {
            // An unknown id throws partway through the loop, leaving the invoices before it
            // already marked Validated on the context.
            foreach (var invoiceId in invoiceIds)
            {
                this.db.BillingInvoices
                    .Single(i => i.Id == invoiceId)
                    .ProcessingStatus = InvoiceProcessingStatusEnum.Validated;
            }
        }

        public void MarkInvoiceAsInProgress(long invoiceId)
        {
            this.db.BillingInvoices
                .Single(i => i.Id == invoiceId)
                .PaymentStatus = InvoicePaymentStatusEnum.InProgress;
        }

        public void MarkInvoiceAsFailed(long invoiceId)
        {
            this.db.BillingInvoices
                .Single(i => i.Id == invoiceId)
                .PaymentStatus = InvoicePaymentStatusEnum.Failed;
        }

        /// <summary>
        /// Copies the incoming invoice onto the tracked row, then updates or creates its send data;
        /// both changes stay pending on the context.
        /// </summary>
        public void AddOrUpdateInvoiceSendData(IBillingInvoiceData invoice, IBillingInvoiceSendData invoiceSendData)
        {
            var fromDb = this.db.BillingInvoices.Single(i => i.Id == invoice.Id);
            DataMapper.Map(invoice, fromDb);

            // The send info is found by the InvoiceId carried in the send data, not by the
            // invoice's Id.
            var invoiceSendInfo = this.db.BillingInvoiceSendInfos.SingleOrDefault(i => i.InvoiceId == invoiceSendData.InvoiceId);
            if (invoiceSendInfo == null)
            {
                invoiceSendInfo = new BillingInvoiceSendData(invoiceSendData);
                // A new send record is linked to the tracked invoice through its navigation
                // property before it is added.
                invoiceSendInfo.Invoice = fromDb;
                this.db.BillingInvoiceSendInfos.Add(invoiceSendInfo);
            }
            else
            {
                DataMapper.Map(invoiceSendData, invoiceSendInfo);
            }
        }

        /// <summary>
        /// Updates the invoice.
        /// </summary>
        /// <param name="invoice">The input invoice.</param>
        public void UpdateInvoice(BillingInvoiceUpdateIn invoice)
        {
            var fromDb = this.db.BillingInvoices.Single(i => i.Id == invoice.Id);

            // A changed line item JSON is recorded as a message placed in front of the older
            // Messages, so the newest change is listed first.
            if (fromDb.ReportedLineItemsJson != invoice.InvoiceLineItemsJson)
            {
                string format = "ReportedLineItems Updated from: '{0}' to :'{1}' at: {2}.{3}{4}";
                fromDb.Messages = string.Format(format, fromDb.ReportedLineItemsJson, invoice.InvoiceLineItemsJson, DateTime.UtcNow, Environment.NewLine, fromDb.Messages);
                fromDb.ReportedLineItemsJson = invoice.InvoiceLineItemsJson;
            }

            InvoiceProcessingStatusEnum invoiceProcessingStatus;
            // An empty or unparsable status string leaves ProcessingStatus as it is; Enum.TryParse
            // is case sensitive here and also accepts numeric strings.
            if (!string.IsNullOrEmpty(invoice.ProcessingStatusString) &&
                Enum.TryParse(invoice.ProcessingStatusString, out invoiceProcessingStatus))
            {
                // A message is written only when the status really changes; assigning the same
                // value is harmless.
                if (fromDb.ProcessingStatus != invoiceProcessingStatus)
                {
                    string format = "Status Updated from: '{0}' to :'{1}' at: {2}.{3}{4}";
                    fromDb.Messages = string.Format(format, fromDb.ProcessingStatus, invoiceProcessingStatus, DateTime.UtcNow, Environment.NewLine, fromDb.Messages);
                }

                fromDb.ProcessingStatus = invoiceProcessingStatus;
            }
        }

        /// <summary>
        /// Gets the max and min dates in invoice history.
        /// </summary>
        /// <returns>
        /// Returns min and max dates
        /// </returns>
        public InvoiceDateInfo GetMaxAndMinDatesInInvoiceHistory()
        {
            InvoiceDateInfo invoiceDateInfo = new InvoiceDateInfo();

            // Grouping on a constant puts every invoice in one group, so one query gives the
            // earliest InvoiceStartTime and the latest InvoiceEndTime.
            var dates =
                this.db.BillingInvoices.GroupBy(constants => 0)
                    .Select(bi => new
                    {
                        MinMonth = bi.Min(x => x.InvoiceStartTime),
                        MaxMonth = bi.Max(x => x.InvoiceEndTime)
                    })
                    .SingleOrDefault();

            // With no invoices there is no group, and the dates keep the default values of
            // InvoiceDateInfo.
            if (dates != null)
            {
                invoiceDateInfo.MinDate = dates.MinMonth;
                invoiceDateInfo.MaxDate = dates.MaxMonth;
            }

            return invoiceDateInfo;
        }

        public void AddBillingInvoiceLineItem(BillingInvoiceLineItemData billingLineItem)
        {
            this.db.InvoiceLineItems.Add(billingLineItem);
        }

        /// <summary>
        /// The key doubles as fallback search text when the setting is missing, and only the first
        /// matching item's amount is returned, or 0 when none matches.
        /// </summary>
        public decimal GetAmountFromInvoiceLineItem(string subscriptonId, DateTime month, string lineItemAppSetting)
        {
            var lineItemString = this.db.GetAppSetting("InvoicePdf", lineItemAppSetting)?.Value ?? lineItemAppSetting;

            // StartTime must equal month exactly, and the description only has to contain the
            // configured text.
            var invoice = this.db.InvoiceLineItems.FirstOrDefault(i => i.Invoice.SubscriptionId == subscriptonId &&
                                                                       i.StartTime == month &&
                                                                       i.Description.Contains(lineItemString));
            if (invoice != null)
            {
                return invoice.Amount;
            }

            return 0;
        }

        /// <summary>
        /// Adds the amounts of every matching credit item for the user in that month and flips the
        /// sign, so items of -20 and -5 give 25.
        /// </summary>
        public decimal GetUserCreditsForUser(string userId, DateTime month)
        {
            var userCreditsString = this.db.GetAppSetting("InvoicePdf", "UserCreditsDisplayName")?.Value ?? "UserCreditsDisplayName";

            var invoices = this.db.InvoiceLineItems.Where(i => i.Invoice.AccountUserId == userId &&
                                                                i.StartTime == month &&
                                                                i.Description.Contains(userCreditsString)).ToList();
            if (invoices.Count != 0)
            {
                return invoices.Sum(i => i.Amount) * -1;
            }

            return 0;
        }

        public bool IsInvoiceGeneratedForMonth(DateTime month)
        {
            // True when any line item, on any invoice, has a StartTime equal to the given value.
            return this.db.InvoiceLineItems.Any(i => i.StartTime == month);
        }

        /// <summary>
        /// Saves edits made to the multi-line text built by GetInvoiceLineItems: stored items
        /// missing from the list are removed, items with Id 0 are added and the rest are
        /// overwritten.
        /// </summary>
        public void UpdateBillingInvoiceLineItem(List<BillingInvoiceLineItemOut> invoiceLineItems, long invoiceId, DateTime invoiceStartTime)
        {
            List<BillingInvoiceLineItemData> invoiceLineItemData = new List<BillingInvoiceLineItemData>();
            DateTime invoiceEndTime, currentTime;
            // New rows get this one UTC time as EndTime and as their created, updated and
            // association times.
            invoiceEndTime = currentTime = DateTime.UtcNow;

            // This must run before the loop: it removes the invoice's stored line items whose ids
            // are not in the input list.
            this.ValidateLineItems(invoiceLineItems, invoiceId, invoiceStartTime, invoiceEndTime, currentTime);
            var unitDisplayName = this.db.GetAppSetting("InvoicePdf", "UnitsDisplayName")?.Value ?? "UnitsDisplayName";
            foreach (var inputLineItem in invoiceLineItems)
            {
                // Splitting on either CR or LF with empty entries removed turns each CRLF pair
                // into a single break, so the three-line name yields three parts; the text must
                // not be empty, because part 0 is always read.
                var breakedLineItemForRenderin = inputLineItem.EditViewInvoiceLineItem.Split("\r\n".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                var unit = 1M;
                var unitRate = inputLineItem.Amount;
                string unitType = null;
                string provider = inputLineItem.Provider != null ? inputLineItem.Provider : "selbelix-billing";
                // Text that does not have exactly three lines, or whose second line does not start
                // with the units label, keeps quantity 1, unit price equal to Amount and no units.
                if (breakedLineItemForRenderin.Length == 3 &&
                    breakedLineItemForRenderin[1].StartsWith(unitDisplayName + ":"))
                {
                    // The quantity must be the second space-separated word, so this relies on a
                    // units label with no spaces: "Units: 5 GB" with Amount 50 gives quantity 5,
                    // unit price 10 and units "GB".
                    var unitsInfo = breakedLineItemForRenderin[1].Split(" ".ToCharArray());
                    // decimal.Parse uses the current culture and throws FormatException when the
                    // token is not a number.
                    unit = decimal.Parse(unitsInfo[1]);
                    // A quantity of 0 keeps the whole Amount as the unit price, which avoids
                    // division by zero.
                    unitRate = unit == 0 ? unitRate : inputLineItem.Amount / unit;
                    unitType = unitsInfo.Length > 2 ? string.Join(" ", unitsInfo.Skip(2)) : null;
                }

                if (inputLineItem.Id == 0) //// Means this is a new service.
                {
                    BillingInvoiceLineItemData billingInvoice = GetBillingInvoiceData(invoiceId, invoiceStartTime, invoiceEndTime, currentTime, inputLineItem, breakedLineItemForRenderin[0], unit, unitRate, unitType, provider);
                    invoiceLineItemData.Add(billingInvoice);
                }
                else
                {
                     this.UpdateExistingLineItems(inputLineItem, breakedLineItemForRenderin[0], unit, unitRate, unitType, provider);
                }
            }

            // New rows are added together after the loop, once the existing rows have been
            // updated.
            this.db.InvoiceLineItems.AddRange(invoiceLineItemData);
        }

        /// <summary>
        /// Updates the invoice line items.
        /// </summary>
        /// <param name="invoiceLineItems">The invoice line items.</param>
        /// <param name="invoiceId">The invoice id.</param>
        /// <param name="invoiceStartTime">The invoice start time.</param>
        public void UpdateLineItems(List<BillingInvoiceLineItemOut> invoiceLineItems, long invoiceId, DateTime invoiceStartTime)
        {
            // Same add, update and remove steps as UpdateBillingInvoiceLineItem, but it takes the
            // description, quantity and unit price from their own fields instead of parsing text.
            List<BillingInvoiceLineItemData> invoiceLineItemData = new List<BillingInvoiceLineItemData>();
            DateTime invoiceEndTime, currentTime;
            invoiceEndTime = currentTime = DateTime.UtcNow;

            ValidateLineItems(invoiceLineItems, invoiceId, invoiceStartTime, invoiceEndTime, currentTime);
            foreach (var inputLineItem in invoiceLineItems)
            {
                var unit = inputLineItem.Description;
                // A quantity of 0 is stored as 1; Units is always written as null, so this path
                // clears units on updated rows.
                var unitQuantity = (inputLineItem.Quantity == 0 ? 1 : inputLineItem.Quantity);
                var unitRate = inputLineItem.UnitPrice;
                string unitType = null;
                // Items without a provider are stored under "selbelix-billing".
                string provider = inputLineItem.Provider != null ? inputLineItem.Provider : "selbelix-billing";

                if (inputLineItem.Id == 0) //// Means this is a new service.
                {
                    BillingInvoiceLineItemData billingInvoice = GetBillingInvoiceData(invoiceId, invoiceStartTime, invoiceEndTime, currentTime, inputLineItem, unit, unitQuantity, unitRate, unitType, provider);
                    invoiceLineItemData.Add(billingInvoice);
                    continue;
                }
                else
                {
                    this.UpdateExistingLineItems(inputLineItem, unit, unitQuantity, unitRate, unitType, provider);
                }
            }

            this.db.InvoiceLineItems.AddRange(invoiceLineItemData);
        }

        /// <summary>
        /// Overwrites the stored row with the same id, and Amount is taken from the input item as
        /// given, not worked out from quantity and price.
        /// </summary>
        private void UpdateExistingLineItems(BillingInvoiceLineItemOut lineItem, string description, decimal quantity, decimal unitPrice, string units, string provider)
        {
            var billingLineItem = this.db.InvoiceLineItems.FirstOrDefault(i => i.Id == lineItem.Id);
            billingLineItem.Description = description;
            billingLineItem.Quantity = quantity;
            billingLineItem.Units = units;
            billingLineItem.UnitPrice = unitPrice;
            billingLineItem.Amount = lineItem.Amount;
            billingLineItem.Provider = provider;
        }

        /// <summary>
        /// Builds a new untracked row for the invoice; the callers add it to the context.
        /// </summary>
        private static BillingInvoiceLineItemData GetBillingInvoiceData(long invoiceId, DateTime invoiceStartTime, DateTime invoiceEndTime,  DateTime currentTime, BillingInvoiceLineItemOut lineItem, string description, decimal quantity, decimal unitPrice, string units, string provider)
        {
            BillingInvoiceLineItemData billingInvoice = new BillingInvoiceLineItemData
            {
                InvoiceId = invoiceId,
                Description = description,
                Quantity = quantity,
                Units = units,
                UnitPrice = unitPrice,
                Amount = lineItem.Amount,
                Provider = provider,
                StartTime = invoiceStartTime,
                EndTime = invoiceEndTime,
                CreatedTime = currentTime,
                UpdatedTime = currentTime,
                InvoiceAssociationTime = currentTime
            };
            return billingInvoice;
        }

        private void ValidateLineItems(List<BillingInvoiceLineItemOut> invoiceLineItems, long invoiceId, DateTime invoiceStartTime, DateTime invoiceEndTime, DateTime currentTime)
        {
            var validateRecords = invoiceLineItems.Select(i => i.Id).ToList();
            // Stored ids are compared with the input ids in memory; input items with Id 0 never
            // match a stored id, so only dropped items are removed.
            foreach (var id in this.db.InvoiceLineItems.Where(i => i.InvoiceId == invoiceId).Select(i => i.Id).ToList().Except(validateRecords).ToList())
            {
                this.db.InvoiceLineItems.RemoveRange(this.db.InvoiceLineItems.Where(i => i.Id == id));
            }

            invoiceStartTime = invoiceStartTime.GetDateTimeAtThisMonth();
            invoiceEndTime = invoiceStartTime.AddMonths(1).AddDays(-1);
            currentTime = DateTime.UtcNow;
        }

        //// Method to Generate List of Invoice Ids to be bundled together.
        public List<KeyValuePair<string, List<IBillingInvoiceData>>> GroupAllInvoices()
        {
            // The grouping logic lives in UserInvoiceGroupingHelper, which receives this
            // repository's context.
            return UserInvoiceGroupingHelper.GroupAllInvoices(this.db);
        }

        /// <summary>
        /// Gets the previous due invoice balance for a  subscription.
        /// </summary>
        /// <param name="subscriptionId">The subscription identifier.</param>
        /// <param name="tillDate">The month for which invoice date is being generated</param>
        /// <param name="invoiceSettings">All invoice settings</param>
        /// <returns>Returns the balance or zero if there are there are no due invoices</returns>
        public decimal GetPreviousInvoiceBalanceForSubscription(string subscriptionId, DateTime tillDate, InvoiceSettingsHelper invoiceSettings)
        {
            // When the setting is off, no earlier balance or late fee is added at all.
            if (!invoiceSettings.IsPreviousBalanceAndLatePaymentFeeApplicable)
            {
                return 0;
            }
            decimal total = 0;
            decimal billAmount = 0;

            // Only unpaid invoices that start before tillDate count, taken oldest first because
            // each fee depends on the running total before it.
            var unpaidInvoices = this.db.BillingInvoices.Where(i => i.SubscriptionId == subscriptionId && i.PaymentStatus != InvoicePaymentStatusEnum.Paid && i.InvoiceStartTime < tillDate).OrderBy(i => i.InvoiceStartTime).ToList();
            foreach (BillingInvoiceData invoice in unpaidInvoices)
            {
                // The fee is worked out from the total carried over from earlier invoices, so the
                // oldest invoice adds no fee: totals 100 and 50 give 100, then 100 plus the fee on
                // 100 plus 50.
                decimal latePaymentFee = billAmount.GetPercentage(invoiceSettings.LatePaymentChargePercentage);
                total = total + latePaymentFee;
                total = total + invoice.GetCurrentInvoiceTotal();
                billAmount = total;
            }

            return total;
        }

        /// <summary>
        /// Gets the invoice application setting with the key specified.
        /// </summary>
        /// <param name="key">setting key.</param>
        /// <returns>Returns the app setting if exist, else null </returns>
        public string GetInvoiceAppSetting(string key)
        {
            // Returns null when the setting or its value is missing.
            return this.db.GetAppSetting("InvoiceMonthlyDataGenerator", key)?.Value;
        }

        /// <summary>
        /// Gets the invoice application setting from the list of setting.
        /// </summary>
        /// <param name="key">The setting key.</param>
        /// <param name="appSettings">The list of settings.</param>
        /// <returns>Returns the setting value of the requested setting key.</returns>
        public string GetInvoiceAppSetting(string key, IList<IAppSettingData> appSettings)
        {
            // Looks in a list loaded once by GetInvoiceAppSettings, so reading many keys needs no
            // query per key; the group is fixed to the same one as the single-key overload.
            return appSettings.FirstOrDefault(x => x.Group == "InvoiceMonthlyDataGenerator" && x.Key == key)?.Value;
        }

        /// <summary>
        /// Gets the invoice app settings.
        /// </summary>
        /// <returns>Return the list of invoice app settings. </returns>
        public IList<IAppSettingData> GetInvoiceAppSettings()
        {
            return this.db.GetAppSettings("InvoiceMonthlyDataGenerator").ToList();
        }
    }
}
