/*
 * Builds, reads and edits user-level invoices that combine a user's per-subscription billing
 * invoices, all through one shared billing database context. AddUserInvoices merges several source
 * invoices into one user invoice with grouped line items. UpdateUserInvoices flags those source
 * invoices as grouped, and MarkUsersInvoicesAsPaid later acts only on flagged ones. Read paths
 * return either itemized lines, whose three-line text UpdateBillingUserInvoiceLineItem parses back
 * when edits are saved, or per-provider totals; GetCustomUserInvoiceById fills a PDF data object
 * step by step. No method here saves changes, so callers must save the context afterwards.
 */
namespace SelbeLix.WAP.Billing.Persistence.Sql.Repositories
{
    using System;
    using System.Collections.Generic;
    using System.Data.Entity;
    using System.Linq;
    using System.Linq.Dynamic.Core;
    using System.Linq.Expressions;
    using System.Text;
    using SelbeLix.Billing.AppSettings;
    using SelbeLix.Billing.AppSettings.Model;
    using SelbeLix.WAP.Billing.Common;
    using SelbeLix.WAP.Billing.Common.Contracts;
    using SelbeLix.WAP.Billing.Common.DataContracts;
    using SelbeLix.WAP.Billing.Common.Settings;
    using SelbeLix.Payment.Contracts.DataContracts;

    /// <summary>
    /// Defines the <see cref="BillingUserInvoicesRepository" />
    /// </summary>
    public class BillingUserInvoicesRepository
    {
        /// <summary>
        /// Defines the db
        /// </summary>
        private readonly BillingDbContext db;

        /// <summary>
        /// Defines the resourceUtilizationRepository
        /// </summary>
        private readonly ResourceUtilizationRepository resourceUtilizationRepository;

        /// <summary>
        /// Defines the billingInvoicesRepository
        /// </summary>
        private readonly BillingInvoicesRepository billingInvoicesRepository;

        /// <summary>
        /// Initializes a new instance of the <see cref="BillingUserInvoicesRepository"/> class.
        /// </summary>
        /// <param name="db">The db<see cref="ISelbeLixBillingRepository"/></param>
        public BillingUserInvoicesRepository(ISelbeLixBillingRepository db)
        {
            // The interface argument must really be a BillingDbContext, or the cast throws
            // InvalidCastException; both helper repositories receive the same instance, so they
            // share its tracked changes.
            this.db = (BillingDbContext)db;
            this.resourceUtilizationRepository = new ResourceUtilizationRepository(db);
            this.billingInvoicesRepository = new BillingInvoicesRepository(db);
        }

        /// <summary>
        /// Adds the user invoices.
        /// </summary>
        /// <param name="invoiceRecords">The invoiceRecords<see cref="List{IBillingInvoiceData}"/></param>
        /// <param name="userId">The userId<see cref="string"/></param>
        public void AddUserInvoices(List<IBillingInvoiceData> invoiceRecords, string userId)
        {
            // Null or empty input returns without adding anything.
            if (invoiceRecords.IsNullOrEmpty())
            {
                return;
            }

            // Balances and fees of every merged source invoice are summed, e.g. previous balances
            // 10 and 5 give 15 on the user invoice.
            decimal previousBalance = invoiceRecords.Select(i => i.PreviousBalance).Sum();
            decimal latePaymentFee = invoiceRecords.Select(i => i.LatePaymentFee).Sum();
            // Line items of all source invoices are flattened into one list before grouping, so
            // one group can span several subscriptions.
            var mergedInvoiceLineItems = invoiceRecords.SelectMany(i => i.InvoiceLineItems).ToList();
            // The helper receives the context and user id; each entry's Value becomes one user
            // line item below.
            var groupedUserLineItems = UserInvoiceGroupingHelper.GetGroupedLineItemsByMrps(mergedInvoiceLineItems, userId, this.db);
            // Header fields are copied from the first source invoice, then the notified flag,
            // summed previous balance and summed late fee override the copy.
            var newUserInvoice = new BillingUserInvoiceData(invoiceRecords.FirstOrDefault()) { IsNotifiedToUser = false, PreviousBalance = previousBalance, LatePaymentFee = latePaymentFee };
            this.db.BillingUserInvoices.Add(newUserInvoice);

            foreach (var x in groupedUserLineItems)
            {
                // Each line item is linked to the new invoice through newUserInvoice.Id as it
                // stands at this point.
                this.db.UserInvoiceLineItems.Add(new BillingUserInvoiceLineItemData(x.Value, newUserInvoice.Id));
            }
        }

        /// <summary>
        /// The GetBillingUserInvoices.
        /// </summary>
        /// <param name="filter">The filter<see cref="Expression{Func{IBillingUserInvoiceData,bool}}"/></param>
        /// <returns>The <see cref="List{IBillingUserInvoiceData}"/></returns>
        public IList<IBillingUserInvoiceData> GetBillingUserInvoices(Expression<Func<IBillingUserInvoiceData, bool>> filter)
        {
            // The caller's filter is appended to the query after SendData is eagerly loaded, so
            // only matching invoices are materialized.
            return this.db.BillingUserInvoices.Include("SendData").Where<IBillingUserInvoiceData>(filter).ToList();
        }

        /// <summary>
        /// Gets the user invoice by identifier.
        /// </summary>
        /// <param name="id">The identifier.</param>
        public IBillingUserInvoiceData GetUserInvoiceById(long id)
        {
            // SingleOrDefault returns null when no invoice has the id and throws if more than one
            // does; UserLineItems are loaded in the same query.
            return this.db.BillingUserInvoices.Include("UserLineItems").SingleOrDefault(i => i.Id == id);
        }

        /// <summary>
        /// The GetCustomUserInvoiceById.
        /// </summary>
        /// <param name="invoiceId">The invoiceId<see cref="long"/></param>
        /// <param name="userProfileSettings">The userProfileSettings<see cref="UserProfileSettings"/></param>
        /// <returns>The <see cref="CustomInvoicePdfDataOut"/></returns>
        public CustomInvoicePdfDataOut GetCustomUserInvoiceById(long invoiceId, UserProfileSettings userProfileSettings)
        {
            CustomInvoicePdfDataOut customInvoice = new CustomInvoicePdfDataOut();
            // The invoice must exist: a null result would throw at the next line.
            var userInvoice = this.GetUserInvoiceById(invoiceId);
            var accountUserId = userInvoice.AccountUserId;
            var currencySymbol = userInvoice.CurrencySymbol;

            // Source subscription invoices are matched by the same user, the same invoice start
            // time and the same currency symbol, which ties them to this user invoice's billing
            // period.
            var subscriptionInvoicesOfUser = this.billingInvoicesRepository
                                       .GetBillingInvoices(i => i.AccountUserId == accountUserId &&
                                               i.InvoiceStartTime == userInvoice.InvoiceStartTime &&
                                               i.CurrencySymbol == currencySymbol).ToList();

            // Each step fills separate fields of customInvoice; the cost summary loads the invoice
            // again by id instead of using userInvoice.
            GetAdminDetails(customInvoice, userProfileSettings);
            GetInvoiceData(customInvoice, userInvoice);
            GetTenantDetails(customInvoice, accountUserId);
            GetInvoiceCostSummary(customInvoice, invoiceId);
            GetInvoiceSubscriptionSummary(customInvoice, subscriptionInvoicesOfUser, accountUserId);
            return customInvoice;
        }

        /// <summary>
        /// The GetTenantDetails.
        /// </summary>
        /// <param name="customInvoice">The customInvoice<see cref="CustomInvoicePdfDataOut"/></param>
        /// <param name="accountUserId">The accountUserId<see cref="string"/></param>
        private void GetTenantDetails(CustomInvoicePdfDataOut customInvoice, string accountUserId)
        {
            var tenant = this.db.GetTenantProfileByUserId(accountUserId);

            // With no tenant profile the tenant fields stay at their defaults instead of failing.
            if (tenant != null)
            {
                customInvoice.TenantCompanyName = tenant.BillingCompany;
                customInvoice.TenantAddressLine1 = tenant.BillingAddress1;
                customInvoice.TenantAddressLine2 = tenant.BillingAddress2;
                customInvoice.TenantCity = tenant.BillingCity;
                customInvoice.TenantPostalCode = tenant.BillingPostalCode;
                customInvoice.TenantCountry = tenant.GetBillingCountry().Name;
                customInvoice.TenantPhoneNumber = tenant.BillingPhoneNumber;
                customInvoice.TenantFaxNumber = tenant.BillingFaxNumber;
                customInvoice.TenantEmailId = tenant.BillingEmailAddress;
            }
        }

        /// <summary>
        /// The GetInvoiceData.
        /// </summary>
        /// <param name="customInvoice">The customInvoice<see cref="CustomInvoicePdfDataOut"/></param>
        /// <param name="userInvoice">The userInvoice<see cref="IBillingUserInvoiceData"/></param>
        private void GetInvoiceData(CustomInvoicePdfDataOut customInvoice, IBillingUserInvoiceData userInvoice)
        {
            customInvoice.InvoiceId = userInvoice.Id;
            customInvoice.AccountUserId = userInvoice.AccountUserId;
            customInvoice.StartTime = userInvoice.InvoiceStartTime;
            customInvoice.EndTime = userInvoice.InvoiceEndTime;
            customInvoice.CreatedTime = userInvoice.InvoiceCreatedTime;
            // Both dates use the current culture's short date format, so the period text varies
            // with the thread culture.
            customInvoice.BillingPeriod = userInvoice.InvoiceStartTime.ToShortDateString() + " - " + userInvoice.InvoiceEndTime.ToShortDateString();
            customInvoice.CurrencySymbol = userInvoice.CurrencySymbol;
            customInvoice.ISOCurrencySymbol = userInvoice.ISOCurrencySymbol;
        }

        /// <summary>
        /// The GetAdminDetails.
        /// </summary>
        /// <param name="customInvoice">The customInvoice<see cref="CustomInvoicePdfDataOut"/></param>
        /// <param name="userProfileSettings">The userProfileSettings<see cref="UserProfileSettings"/></param>
        private void GetAdminDetails(CustomInvoicePdfDataOut customInvoice, UserProfileSettings userProfileSettings)
        {
            customInvoice.AdminCompanyName = userProfileSettings.CompanyName;
            customInvoice.AdminAddressLine1 = userProfileSettings.AddressLine1;
            customInvoice.AdminAddressLine2 = userProfileSettings.AddressLine2;
            customInvoice.AdminCity = userProfileSettings.City;
            customInvoice.AdminPostalCode = userProfileSettings.PostalCode;
            customInvoice.AdminCountry = userProfileSettings.Country;
            customInvoice.AdminPhoneNumber = userProfileSettings.PhoneNumber;
            customInvoice.AdminFaxNumber = userProfileSettings.FaxNumber;
            customInvoice.AdminEmailId = userProfileSettings.EmailId;
        }

        /// <summary>
        /// The GetInvoiceCostSummary.
        /// </summary>
        /// <param name="customInvoice">The customInvoice<see cref="CustomInvoicePdfDataOut"/></param>
        /// <param name="invoiceId">The invoiceId<see cref="long"/></param>
        private void GetInvoiceCostSummary(CustomInvoicePdfDataOut customInvoice, long invoiceId)
        {
            var invoiceCostSummary = new List<InvoiceCostSummary>();
            // Costs come from the ungrouped form of the invoice, so each stored line item gives
            // one or two summary rows.
            var userInvoiceLineItems = this.GetUserInvoiceById(invoiceId, false).LineItems;
            userInvoiceLineItems.Reverse();

            foreach (var lineItem in userInvoiceLineItems)
            {
                InvoiceCostSummary costSummary = new InvoiceCostSummary();
                decimal lineItemAmount = lineItem.Amount.RoundDecimal(4);
                string description = lineItem.Description;
                costSummary.Description = description;

                // The check is case-sensitive; lines whose description contains "Tax" get no
                // quantity or unit price, only an amount.
                if (!description.Contains("Tax"))
                {
                    costSummary.Quantity = string.Format("{0} {1}", lineItem.Quantity.RoundDecimal(4), lineItem.Units);
                    costSummary.UnitPrice = lineItem.UnitPrice;
                }

                costSummary.Amount = lineItemAmount;

                // For priced metered lines the row shows the monthly list price and the
                // undiscounted amount, and any difference is added as a separate Discount row.
                if (lineItem.MeteredResourcePricingDataId != null)
                {
                    var meteredPricingData = this.db.GetMeteredPricingData(lineItem.MeteredResourcePricingDataId.Value);
                    decimal unitPrice = meteredPricingData.MonthlyUnitPrice;
                    decimal lineItemOriginalAmount = (unitPrice * lineItem.Quantity).RoundDecimal(4);
                    costSummary.UnitPrice = unitPrice;
                    costSummary.Amount = lineItemOriginalAmount;
                    invoiceCostSummary.Add(costSummary);
                    // Example: stored amount 90, monthly unit price 10, quantity 10 gives original
                    // amount 100 and a Discount row of -10.
                    var discountAmount = lineItemAmount - lineItemOriginalAmount;

                    // No Discount row is added when the stored amount equals the list-price
                    // amount.
                    if (discountAmount != decimal.Zero)
                    {
                        InvoiceCostSummary discountCostSummary = new InvoiceCostSummary();
                        discountCostSummary.Description = "Discount";
                        discountCostSummary.Amount = discountAmount;
                        invoiceCostSummary.Add(discountCostSummary);
                    }
                }
                else
                {
                    invoiceCostSummary.Add(costSummary);
                }
            }

            customInvoice.InvoiceCostSummaryList.AddRange(invoiceCostSummary);
        }

        /// <summary>
        /// The GetInvoiceSubscriptionSummary.
        /// </summary>
        /// <param name="customInvoice">The customInvoice<see cref="CustomInvoicePdfDataOut"/></param>
        /// <param name="subscriptionInvoicesOfUser">The subscriptionInvoicesOfUser<see cref="List{IBillingInvoiceData}"/></param>
        /// <param name="userId">The userId<see cref="string"/></param>
        private void GetInvoiceSubscriptionSummary(CustomInvoicePdfDataOut customInvoice, List<IBillingInvoiceData> subscriptionInvoicesOfUser, string userId)
        {
            var invoiceSubscriptionSummary = new List<InvoiceSubscriptionSummary>();
            // A missing setting yields null, which is parsed with false as the fallback, so
            // proration of unit prices is off by default.
            bool isProrateMrpUnitPrice = (this.db.GetAppSetting("TierDiscount", "IsProrateMrpUnitPriceForValidDays")?.Value).TryParseBool(false);

            foreach (var invoice in subscriptionInvoicesOfUser)
            {
                // Each source invoice's line items become rows labelled with that invoice's
                // subscription id and name.
                var mergedInvoiceLineItems = invoice.InvoiceLineItems.ToList();

                foreach (var lineItem in mergedInvoiceLineItems)
                {
                    {
                        // Tax lines are skipped entirely in the subscription summary.
                        if (lineItem.Description.Contains("Tax"))
                        {
                            continue;
                        }

                        InvoiceSubscriptionSummary subscriptionSummary = new InvoiceSubscriptionSummary();
                        subscriptionSummary.SubscriptionId = invoice.SubscriptionId;
                        subscriptionSummary.SubscriptionName = invoice.SubscriptionName;
                        subscriptionSummary.Description = lineItem.Description;
                        // Starts as the number of days in the month of the line's start; StartTime
                        // must be set or .Value throws InvalidOperationException.
                        int validDays = lineItem.StartTime.Value.GetDaysInMonth();

                        var quantity = lineItem.Quantity;
                        var unitPrice = lineItem.UnitPrice;

                        // Only metered lines are recalculated; other lines keep their stored
                        // quantity and unit price.
                        if (lineItem.MeteredResourcePricingDataId.HasValue)
                        {
                            var mrpData = this.db.GetMeteredPricingData(lineItem.MeteredResourcePricingDataId.Value);

                            unitPrice = mrpData.MonthlyUnitPrice;

                            // Fixed-fee add-ons keep the full-month day count and the stored
                            // quantity; other services are cut to the days the helper reports as
                            // valid.
                            if (!mrpData.ServiceType.EqualsIgnoreCaseInvarientCulture("FixedFeeAddOn"))
                            {
                                validDays = UserInvoiceGroupingHelper.GetValidDays(userId, lineItem.MeteredResourcePricingDataId, this.db, lineItem.StartTime.Value, lineItem.EndTime.Value);
                                quantity = UserInvoiceGroupingHelper.GetQuantity(quantity, validDays);

                                if (isProrateMrpUnitPrice)
                                {
                                    // Proration divides by a fixed 30, not by the month length;
                                    // e.g. monthly price 60 with 15 valid days gives 30.
                                    unitPrice = (unitPrice / 30) * validDays;
                                }
                            }
                        }

                        subscriptionSummary.Quantity = string.Format("{0} {1}", quantity.RoundDecimal(4), lineItem.Units);
                        subscriptionSummary.UnitPrice = unitPrice;
                        // The row amount is recomputed from the adjusted quantity and unit price
                        // rather than taken from the stored amount.
                        subscriptionSummary.Amount = (quantity * unitPrice).RoundDecimal(4);
                        invoiceSubscriptionSummary.Add(subscriptionSummary);
                    }
                }
            }

            customInvoice.InvoiceSubscriptionSummaryList.AddRange(invoiceSubscriptionSummary);
        }

        /// <summary>
        /// The GetUserInvoiceById.
        /// </summary>
        /// <param name="invoiceId">The invoiceId<see cref="long"/></param>
        /// <param name="isInvoiceLineItemsGroupedPerRP">The isInvoiceLineItemsGroupedPerRP<see cref="bool"/></param>
        /// <returns>The <see cref="BillingUserInvoiceOut"/></returns>
        public BillingUserInvoiceOut GetUserInvoiceById(long invoiceId, bool isInvoiceLineItemsGroupedPerRP)
        {
            var userInvoice = this.GetUserInvoiceById(invoiceId);
            // The flag selects how the output object is built from the entity and its send data.
            var userInvoiceOut = new BillingUserInvoiceOut(userInvoice, userInvoice.InvoiceSendData, true);
            List<CustomerInvoiceLineItem> generatedInvoiceLineItems = new List<CustomerInvoiceLineItem>();

            // True gives one total row per provider; false gives one row per stored line item with
            // a multi-line description.
            if (isInvoiceLineItemsGroupedPerRP)
            {
                generatedInvoiceLineItems.AddRange(this.GetGroupedUserLineItems(userInvoice.UserInvoiceLineItems.ToList(), invoiceId, userInvoice.AccountUserId, userInvoice.InvoiceStartTime.GetDateTimeAtThisMonth()));
            }
            else
            {
                generatedInvoiceLineItems.AddRange(this.GetInvoiceLineItems(userInvoice.UserInvoiceLineItems.ToList()));
            }

            userInvoiceOut.CustomerLineItems = generatedInvoiceLineItems;
            return userInvoiceOut;
        }

        /// <summary>
        /// The GetGroupedUserLineItems.
        /// </summary>
        /// <param name="invoiceLineItems">The invoiceLineItems<see cref="List{IBillingUserInvoiceLineItemData}"/></param>
        /// <param name="invoiceId">The invoiceId<see cref="long"/></param>
        /// <param name="adminId">The adminId<see cref="string"/></param>
        /// <param name="invoiceStartTime">The invoiceStartTime<see cref="DateTime"/></param>
        /// <returns>The <see cref="List{CustomerInvoiceLineItem}"/></returns>
        private List<CustomerInvoiceLineItem> GetGroupedUserLineItems(List<IBillingUserInvoiceLineItemData> invoiceLineItems, long invoiceId, string adminId, DateTime invoiceStartTime)
        {
            List<CustomerInvoiceLineItem> generatedInvoiceItems = new List<CustomerInvoiceLineItem>();
            // When the setting is true, every provider is totalled, including selbelix-billing,
            // Tax and UserCredits; when false or missing, those three are listed line by line
            // after the totals.
            bool isGroupInvoiceLineItemsForBilling = (this.db.GetAppSetting("InvoiceMonthlyDataGenerator", "IsGroupInvoiceLineItemForBilling")?.Value).TryParseBool(false);

            List<string> invoiceProvider = new List<string>();

            if (isGroupInvoiceLineItemsForBilling)
            {
                invoiceProvider = invoiceLineItems.Select(i => i.Provider).Distinct().ToList();
            }
            else
            {
                // These three provider names must match the ones selected at the end of this
                // method, or lines would be dropped or listed twice.
                invoiceProvider = invoiceLineItems.Where(i => i.Provider != "selbelix-billing" && i.Provider != "Tax" && i.Provider != "UserCredits").Select(i => i.Provider).Distinct().ToList();
            }

            foreach (var provider in invoiceProvider)
            {
                // Provider matching is exact and case-sensitive, so each distinct spelling becomes
                // its own row.
                var providerwiseInvoiceLineItems = invoiceLineItems.Where(i => i.Provider == provider).ToList();
                // The virtual machine count is queried for every provider, but it is only used as
                // the quantity for selbelix-vconnect.
                long resourceCount = this.resourceUtilizationRepository.GetResourceCountForUser(adminId, provider, "Virtual Machines", invoiceStartTime);

                // Quantity, unit price and amount are plain sums over the provider's lines, e.g.
                // unit prices 2 and 3 give a shown unit price of 5.
                var providerwiseGeneratedInvoiceLineItem = new CustomerInvoiceLineItem()
                {
                    Name = provider.ToUpperInvariant(),
                    Quantity = provider.Equals("selbelix-vconnect") ? resourceCount : providerwiseInvoiceLineItems.Sum(s => s.Quantity),
                    UnitPrice = providerwiseInvoiceLineItems.Sum(s => s.UnitPrice),
                    Amount = providerwiseInvoiceLineItems.Sum(s => s.Amount)
                };

                generatedInvoiceItems.Add(providerwiseGeneratedInvoiceLineItem);
            }

            if (!isGroupInvoiceLineItemsForBilling)
            {
                // Each credit, tax or billing line keeps its own values, named by its upper-cased
                // description.
                var credits = invoiceLineItems.Where(i => i.Provider == "selbelix-billing" || i.Provider == "Tax" || i.Provider == "UserCredits").ToList();

                foreach (var credit in credits)
                {
                    var providerwiseGeneratedInvoiceLineItem = new CustomerInvoiceLineItem()
                    {
                        Name = credit.Description.ToUpperInvariant(),
                        Quantity = credit.Quantity,
                        UnitPrice = credit.UnitPrice,
                        Amount = credit.Amount
                    };

                    generatedInvoiceItems.Add(providerwiseGeneratedInvoiceLineItem);
                }
            }

            return generatedInvoiceItems;
        }

        /// <summary>
        /// The GetInvoiceLineItems.
        /// </summary>
        /// <param name="billingUserInvoiceLineItems">The billingUserInvoiceLineItems<see cref="List{IBillingUserInvoiceLineItemData}"/></param>
        /// <returns>The <see cref="List{CustomerInvoiceLineItem}"/></returns>
        private List<CustomerInvoiceLineItem> GetInvoiceLineItems(List<IBillingUserInvoiceLineItemData> billingUserInvoiceLineItems)
        {
            var generatedInvoiceItems = new List<CustomerInvoiceLineItem>();

            foreach (var billingUserInvoiceLineItem in billingUserInvoiceLineItems)
            {
                var generatedInvoiceItem = new CustomerInvoiceLineItem
                {
                    Quantity = billingUserInvoiceLineItem.Quantity,
                    QuantityUnits = billingUserInvoiceLineItem.Units,
                    UnitPrice = billingUserInvoiceLineItem.UnitPrice,
                    Amount = billingUserInvoiceLineItem.Amount,
                };

                string lineItemDescription = billingUserInvoiceLineItem.Description;

                // Lines with units get the three-line text "description / Units: quantity units /
                // Period: start - end", which UpdateBillingUserInvoiceLineItem parses back;
                // StartTime and EndTime must then be set.
                if (!string.IsNullOrEmpty(billingUserInvoiceLineItem.Units))
                {
                    lineItemDescription = string.Empty;
                    var lineItemPeriod = billingUserInvoiceLineItem.StartTime.Value.ToShortDateString() + " - " + billingUserInvoiceLineItem.EndTime.Value.ToShortDateString();
                    StringBuilder description = new StringBuilder();
                    description.AppendLine(billingUserInvoiceLineItem.Description);
                    var units = string.Format("Units: {0} {1}", billingUserInvoiceLineItem.Quantity, billingUserInvoiceLineItem.Units);
                    description.AppendLine(units);
                    description.AppendLine("Period: " + lineItemPeriod);
                    lineItemDescription = description.ToString();
                }

                // Lines without units keep their plain description as the name.
                generatedInvoiceItem.Name = lineItemDescription;

                generatedInvoiceItems.Add(generatedInvoiceItem);
            }

            return generatedInvoiceItems;
        }

        /// <summary>
        /// The ApproveUserInvoice.
        /// </summary>
        /// <param name="invoiceId">The invoiceId<see cref="long"/></param>
        public void ApproveUserInvoice(long invoiceId)
        {
            // Single throws if the id is missing or duplicated; the status change stays in the
            // context until it is saved.
            var invoice = this.db.BillingUserInvoices.Single(i => i.Id == invoiceId);
            invoice.ProcessingStatus = InvoiceProcessingStatusEnum.InvoiceBillCalculationApproved;
        }

        /// <summary>
        /// The ApproveUserInvoices.
        /// </summary>
        /// <param name="invoiceIds">The invoiceIds<see cref="long[]"/></param>
        public void ApproveUserInvoices(long[] invoiceIds)
        {
            // Ids are handled one by one, so a missing id throws after earlier invoices in the
            // array were already changed in the context.
            foreach (var invoiceId in invoiceIds)
            {
                var invoice = this.db.BillingUserInvoices.Single(i => i.Id == invoiceId);
                invoice.ProcessingStatus = InvoiceProcessingStatusEnum.InvoiceBillCalculationApproved;
            }
        }

        /// <summary>
        /// The UpdateUserInvoice.
        /// </summary>
        /// <param name="invoice">The invoice<see cref="BillingUserInvoiceUpdateIn"/></param>
        public void UpdateUserInvoice(BillingUserInvoiceUpdateIn invoice)
        {
            // A null or empty status string leaves the invoice untouched and does not even load
            // it.
            if (string.IsNullOrEmpty(invoice.ProcessingStatusString))
            {
                return;
            }

            var userInvoice = this.db.BillingUserInvoices.Single(i => i.Id == invoice.Id);

            // The status string is parsed as the enum name or number; an unparsable string changes
            // nothing.
            if (InvoiceProcessingStatusEnum.TryParse(invoice.ProcessingStatusString, out InvoiceProcessingStatusEnum status))
            {
                if (userInvoice.ProcessingStatus != status)
                {
                    // The new entry is placed before the older messages, so the log reads newest
                    // first, each entry ending with a line break.
                    string updateLog = "Status Updated from: '{0}' to :'{1}' at: {2}.{3}{4}";
                    userInvoice.Messages = string.Format(updateLog, userInvoice.ProcessingStatus, status, DateTime.UtcNow, Environment.NewLine, userInvoice.Messages);
                }

                userInvoice.ProcessingStatus = status;
            }
        }

        /// <summary>
        /// The IsAnyBillingUserInvoices.
        /// </summary>
        /// <param name="filter">The filter<see cref="Expression{Func{IBillingUserInvoiceData, bool}}"/></param>
        /// <returns>The <see cref="bool"/></returns>
        public bool IsAnyBillingUserInvoices(Expression<Func<IBillingUserInvoiceData, bool>> filter)
        {
            // The filter runs as an existence query, so no invoice is materialized.
            return this.db.BillingUserInvoices.Any(filter);
        }

        /// <summary>
        /// The UpdateBillingUserInvoiceLineItem.
        /// </summary>
        /// <param name="userInvoiceLineItem">The userInvoiceLineItem<see cref="List{BillingUserInvoiceLineItemOut}"/></param>
        /// <param name="userInvoiceId">The userInvoiceId<see cref="long"/></param>
        /// <param name="invoiceStartTime">The invoiceStartTime<see cref="DateTime"/></param>
        public void UpdateBillingUserInvoiceLineItem(List<BillingUserInvoiceLineItemOut> userInvoiceLineItem, long userInvoiceId, DateTime invoiceStartTime)
        {
            // Stored lines whose ids are missing from the submitted list are deleted; e.g. stored
            // 1, 2, 3 and submitted 1 and 0 removes 2 and 3, while 0 marks a new line.
            var ids = userInvoiceLineItem.Select(i => i.Id).ToList();
            var baseLineItemIds = this.db.UserInvoiceLineItems.Where(i => i.UserInvoiceId == userInvoiceId).Select(i => i.Id).ToList();

            foreach (var id in baseLineItemIds.Except(ids).ToList())
            {
                this.db.UserInvoiceLineItems.RemoveRange(this.db.UserInvoiceLineItems.Where(i => i.Id == id));
            }

            var newLineItems = new List<BillingUserInvoiceLineItemData>();

            invoiceStartTime = invoiceStartTime.GetDateTimeAtThisMonth();
            // New lines span from the normalized start to one day before the same day of the next
            // month.
            var invoiceEndTime = invoiceStartTime.AddMonths(1).AddDays(-1);
            var now = DateTime.UtcNow;

            foreach (var lineItem in userInvoiceLineItem)
            {
                // Splitting on both CR and LF characters with empty entries removed turns the text
                // built by GetInvoiceLineItems back into its separate lines.
                var viewInvoiceLineItem = lineItem.EditViewInvoiceLineItem.Split("\r\n".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                decimal quantity = 1;
                // Without a parseable Units line the line is stored as quantity 1 at a unit price
                // equal to its amount.
                decimal unitPrice = lineItem.Amount;
                string units = null;
                // Lines without a provider are filed under "selbelix-billing". When line items are
                // not grouped, that provider makes them appear as individual rows rather than in a
                // provider total.
                string provider = lineItem.Provider ?? "selbelix-billing";

                // Only text of exactly three lines whose second line starts with "Units:" is
                // parsed; e.g. "Units: 5 GB" with amount 20 gives quantity 5, units "GB" and unit
                // price 4.
                if (viewInvoiceLineItem.Length == 3 && viewInvoiceLineItem[1].StartsWith("Units:"))
                {
                    var strArray = viewInvoiceLineItem[1].Split(" ".ToCharArray());
                    // decimal.Parse uses the current culture and throws if the second token is not
                    // a number.
                    quantity = decimal.Parse(strArray[1]);
                    // A zero quantity keeps the amount as the unit price, which avoids a division
                    // by zero.
                    unitPrice = quantity == decimal.Zero ? unitPrice : lineItem.Amount / quantity;
                    // Units are every token after the quantity, rejoined with single spaces, or
                    // null when none remain.
                    units = strArray.Length > 2 ? string.Join(" ", strArray.Skip(2)) : null;
                }

                // Id 0 marks a new line, which gets the computed period and timestamps; existing
                // lines keep their period and times.
                if (lineItem.Id == 0)
                {
                    var newLineItem = new BillingUserInvoiceLineItemData()
                    {
                        UserInvoiceId = userInvoiceId,
                        Description = viewInvoiceLineItem[0],
                        Quantity = quantity,
                        Units = units,
                        UnitPrice = unitPrice,
                        Amount = lineItem.Amount,
                        Provider = provider,
                        StartTime = invoiceStartTime,
                        EndTime = invoiceEndTime,
                        CreatedTime = now,
                        UpdatedTime = now,
                    };

                    newLineItems.Add(newLineItem);
                }
                else
                {
                    // A nonzero id must belong to a stored line item, or the null result throws at
                    // the next line.
                    var baseLineItem = this.db.UserInvoiceLineItems.FirstOrDefault(i => i.Id == lineItem.Id);
                    baseLineItem.Description = viewInvoiceLineItem[0];
                    baseLineItem.Quantity = quantity;
                    baseLineItem.Units = units;
                    baseLineItem.UnitPrice = unitPrice;
                    baseLineItem.Amount = lineItem.Amount;
                    baseLineItem.Provider = provider;
                }
            }

            // New lines are added in one batch after all existing lines were updated.
            this.db.UserInvoiceLineItems.AddRange(newLineItems);
        }

        /// <summary>
        /// The UpdateUserInvoices.
        /// </summary>
        /// <param name="invoices">The invoices<see cref="List{IBillingInvoiceData}"/></param>
        public void UpdateUserInvoices(List<IBillingInvoiceData> invoices)
        {
            foreach (var invoice in invoices)
            {
                // Setting this flag is what lets MarkUsersInvoicesAsPaid find these source
                // invoices later; each id must exist, or the null result throws.
                this.db.BillingInvoices.SingleOrDefault(i => i.Id == invoice.Id).IsUserInvoicesGrouped = true;
            }
        }

        /// <summary>
        /// The MarkUsersInvoicesAsPaid.
        /// </summary>
        /// <param name="userId">The userId<see cref="string"/></param>
        /// <param name="currencySymbol">The currencySymbol<see cref="string"/></param>
        public void MarkUsersInvoicesAsPaid(string userId, string currencySymbol)
        {
            // Only source invoices already flagged as grouped into user invoices, for this user
            // and currency, are marked paid.
            var userInvoices = this.db.BillingInvoices.Where(i => i.AccountUserId == userId && i.CurrencySymbol == currencySymbol && i.IsUserInvoicesGrouped);

            // With no matching invoices the method returns before the query is materialized.
            if (userInvoices.IsNullOrEmpty())
            {
                return;
            }

            // Payment status is changed on the tracked entities and takes effect once the context
            // is saved.
            userInvoices.ToList().ForEach(x => x.PaymentStatus = InvoicePaymentStatusEnum.Paid);
        }

        /// <summary>
        /// Gets the invoice application setting.
        /// </summary>
        /// <param name="key">The key.</param>
        public string GetInvoiceAppSetting(string key)
        {
            // Returns null when the setting is missing from the InvoiceMonthlyDataGenerator group.
            return this.db.GetAppSetting("InvoiceMonthlyDataGenerator", key)?.Value;
        }

        /// <summary>
        /// Gets the invoice application setting.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <param name="appSettings">The application settings.</param>
        public string GetInvoiceAppSetting(string key, IList<IAppSettingData> appSettings)
        {
            // Looks up the same group in a list loaded beforehand, e.g. by GetInvoiceAppSettings,
            // so repeated lookups need no database query; group and key must match exactly.
            return appSettings.FirstOrDefault(x => x.Group == "InvoiceMonthlyDataGenerator" && x.Key == key)?.Value;
        }

        /// <summary>
        /// Gets the invoice application settings.
        /// </summary>
        public IList<IAppSettingData> GetInvoiceAppSettings()
        {
            // Materializes the whole group at once for use with the list-based overload above.
            return this.db.GetAppSettings("InvoiceMonthlyDataGenerator").ToList();
        }
    }
}
