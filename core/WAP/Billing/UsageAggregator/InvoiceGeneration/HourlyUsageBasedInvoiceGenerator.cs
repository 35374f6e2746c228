/*
 * Builds one subscription's monthly invoice from hourly metered usage summaries held in memory. It
 * then adds add-ons, minimum monthly fees, one-time fees, service catalog transactions, plan
 * credits, tax, user credits and previous balance. ShouldGenerate first decides whether the month
 * needs an invoice at all, and flags the pending summaries as errors when an invoice for that
 * month start already exists. GenerateInvoiceForMonthWithinTx then fills a fresh invoice in a
 * fixed order, because several steps read the running invoice total built by the steps before
 * them. Process turns each usage summary into a charge line, optionally followed by negative
 * unit-credit and cost-credit lines, and marks each summary processed, including those skipped for
 * zero units.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Linq;
using System.Text;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.WAP.Billing.Persistence.Sql;
using SelbeLix.WAP.Billing.Persistence.Sql.Data;
using SelbeLix.WAP.Billing.Persistence.Sql.Logic;
using SelbeLix.WAP.Billing.Persistence.Sql.Repositories;

namespace SelbeLix.WAP.Billing.UsageAggregator.InvoiceGeneration
{
    class HourlyUsageBasedInvoiceGenerator : AbstractInvoiceGenerator
    {
        /// <summary>
        /// Copied into a new list at construction, so the incoming sequence is enumerated once and
        /// later changes to the caller's sequence don't alter the set billed here.
        /// </summary>
        private readonly List<IBillingMonthlyResourceSummary> toProcessRecords;

        public HourlyUsageBasedInvoiceGenerator(IEnumerable<IBillingMonthlyResourceSummary> toProcessRecords)
        {
            this.toProcessRecords = new List<IBillingMonthlyResourceSummary>(toProcessRecords);
        }

        /// <summary>
        /// Returns true only when no invoice exists yet for this subscription and month start and
        /// there is something to bill: usage summaries, add-ons created by month end, unprocessed
        /// minimum monthly fee records ending by month end, or a one-time fee expiring in this
        /// calendar month. With nothing to bill and no invoice, it returns false without writing
        /// anything.
        /// </summary>
        protected override bool ShouldGenerate(DateTime monthToProcess, string subscriptionId, InitialDetailsBeforeTx initialDetails, ISelbeLixBillingRepository db)
        {
            //get the last second of this month as a cut off
            DateTime lastMonthToProcess = monthToProcess.GetDateTimeForLastDayInThisMonth();

            // Matched on exact equality of InvoiceStartTime with monthToProcess; SingleOrDefault
            // throws if more than one invoice matches.
            IBillingInvoiceData selbeLixInvoice = new BillingInvoicesRepository(db).GetBillingInvoices(d => d.InvoiceStartTime == monthToProcess && d.SubscriptionId == subscriptionId).SingleOrDefault();

            IEnumerable<ISubscriptionAddOnData> addOnsToProcess = db.GetAddOnList(i => i.SubscriptionId == subscriptionId && i.CreatedTime <= lastMonthToProcess);

            IEnumerable<ISubscriptionMinimumMonthlyFeeData> unprocessedMrfsForSub = db.GetUnProcessedMinimumMonthlyFeeDataForSubscription(i => i.SubscriptionId == subscriptionId && i.EndTime <= lastMonthToProcess && !i.IsProcessed);
            // Matched on year and month only, so an expiry on any day of the processed month
            // qualifies; for example, an expiry on the 20th qualifies when that month is
            // processed.
            List<ISubscriptionData> subsListToApplyOneTimeFee = db.GetSubscriptions(s => s.SubscriptionId == subscriptionId && s.ShouldApplyOneTimeFee && s.OneTimeFeeExpiryDate.Year == monthToProcess.Year && s.OneTimeFeeExpiryDate.Month == monthToProcess.Month).ToList();

            if (toProcessRecords.Any() || addOnsToProcess.Any() || unprocessedMrfsForSub.Any() || subsListToApplyOneTimeFee.Any())
            {
                if (selbeLixInvoice == null)
                {
                    return true;
                }
            }
            // An existing invoice takes precedence over pending work: every in-memory summary is
            // marked processed and in error with the message below, and the change is saved before
            // returning false.
            if (selbeLixInvoice != null)
            {
                //this means invoices were already generated and the results were saved to db. 
                //prcoessed reset was called probably because of some crash after invoice generation.. 
                //but admin has to remove/fix the invoices and then retry so that all processed records are reset
                string errorText = "Invoices were already generated for this subscription in this month. Admin has to fix and retry for this month.";
                foreach (IBillingMonthlyResourceSummary r in toProcessRecords)
                {
                    r.IsProcessed = true;
                    r.IsError = true;
                    r.ErrorText = errorText;
                }
                db.SaveChanges();
            }
            return false;
        }

        
        /// <summary>
        /// Builds the month's invoice in memory by running each step in a fixed order against the
        /// same invoiceData. Later steps such as plan credits and resource cost credits read the
        /// current invoice total, so moving a step changes which charges that total includes.
        /// </summary>
        protected override BillingInvoiceData GenerateInvoiceForMonthWithinTx(DateTime monthToProcess, InitialDetailsBeforeTx initialDetails, ISelbeLixBillingRepository db)
        {
            ISubscriptionData subscription = initialDetails.Subscription;
            string subscriptionId = subscription.SubscriptionId;
            IPricingProfileData planPricing = initialDetails.PlanPricing;

            //Get the new un-initialized invoice
            BillingInvoiceData invoiceData = InvoiceGenerationHelper.GetNewBillingInvoiceData(monthToProcess, subscriptionId, subscription, planPricing);

            // Loaded once and passed to every step, so all display names come from the same list;
            // a missing name falls back to its setting key.
            List<IAppSettingData> invoicePdfSettings = db.GetAppSettings("InvoicePdf").ToList();

            // Both start at the SQL minimum date so that any billed record's dates replace them in
            // Process.
            DateTime maxLastProcessed = SqlDateTime.MinValue.Value;
            DateTime endDate = SqlDateTime.MinValue.Value;
            int daysinMonth = monthToProcess.GetDaysInMonth();

            // Must be set before any line item is added, because AddBillingInvoiceLineItem copies
            // the invoice's start and end times onto each line, and Process puts this end time in
            // the billing-period text.
            invoiceData.InvoiceEndTime = invoiceData.InvoiceStartTime.GetDateTimeForLastDayInThisMonth();

            IAppSettingData filterSetting = db.GetAppSetting("InvoiceMonthlyDataGenerator", "ShouldIncludeSubscriptionIdInInvoiceLineItems");
            // Subscription ids are included when the setting row is missing; when the row is
            // present, its value is parsed with false passed as the fallback.
            bool shouldIncludeSubscriptionIdInInvoiceLineItems = filterSetting == null || filterSetting.Value.TryParseBool(false);


            //Enhance the invoice with the amount calculated from the metered data
            if (toProcessRecords != null)
            {
                // Adds usage lines and sets IsProcessed on every summary; maxLastProcessed and
                // endDate come back updated through ref.
                Process(db, toProcessRecords, invoiceData, shouldIncludeSubscriptionIdInInvoiceLineItems,
                                 ref maxLastProcessed, ref endDate, subscription.CreatedTime, invoicePdfSettings);
            }
            AddOnFixedFeeInvoiceGenerator.ApplyAddOnItems(subscription, planPricing, invoiceData, monthToProcess, shouldIncludeSubscriptionIdInInvoiceLineItems
                                                             , db, invoicePdfSettings);

            // The fee is applied and then its record is marked processed; the marking only flags
            // the record whose end time equals this month's cut-off exactly.
            InvoiceMinimumMonthlyFeeApplier.ApplyMinimumMonthlyFeeIfApplicable(
                                monthToProcess, invoiceData, subscription
                                , shouldIncludeSubscriptionIdInInvoiceLineItems
                                , db
                                , invoicePdfSettings
                                );
            //mark this MFR as complete
            ProcessMinimumMonthlyFee(
                monthToProcess,
                subscription,
                planPricing,
                db
                );

            InvoiceOneTimeFeeApplier.ApplyOneTimeFeeIfApplicable(monthToProcess, invoiceData, subscription
                                       , shouldIncludeSubscriptionIdInInvoiceLineItems
                                       , db
                                       , invoicePdfSettings);

            // This month's service catalog log entries are marked processed only after the applier
            // has added its lines.
            InvoiceServiceCatalogTransactionsApplier.ApplyServiceCatalogTransactionsIfApplicable(monthToProcess, invoiceData, subscription
                                   , shouldIncludeSubscriptionIdInInvoiceLineItems
                                   , db
                                   , invoicePdfSettings);
            //save
            ProcessServiceCatalogTransactionLog(
                monthToProcess,
                subscription,
                planPricing,
                db
                );

            //apply back plan credits also only after min monthly fee. if we apply at the end, the total will not include min monthly fee 
            //and we may give more credits than the user paid for 
            InvoicePlanCreditsApplier.ApplyPlanCreditsIfApplicable(subscription, planPricing, invoiceData, subscription.CreatedTime
                                                                             , shouldIncludeSubscriptionIdInInvoiceLineItems
                                                                             , db, invoicePdfSettings);

            InvoiceTaxApplier.ApplyTaxIfApplicable(subscription, planPricing, invoiceData, shouldIncludeSubscriptionIdInInvoiceLineItems, db, invoicePdfSettings);

            InvoiceUserCreditsApplier.ApplyUserCreditsIfApplicable(invoiceData, shouldIncludeSubscriptionIdInInvoiceLineItems, db
                                             , invoicePdfSettings);

            // Previous balance and late fee are added last, after every charge and credit for this
            // month.
            InvoicePreviousBalanceApplier.ApplyPrevBalanceAndLateFeeIfApplicable(invoiceData, db);

            return invoiceData;
        }


        private void ProcessOneTimeFee(string subscriptionId, BillingDbContext db)
        {
            var sub = db.Subscriptions.FirstOrDefault(i => i.SubscriptionId == subscriptionId);

            if(sub != null)
            {
                sub.ShouldApplyOneTimeFee = false;
            }
            db.SaveChanges();
        }
        
        /// <summary>
        /// Marks processed the minimum monthly fee record for this subscription, its current
        /// pricing profile and this month. The match on EndTime is exact, so a record whose end
        /// time differs from the computed month-end cut-off, even by a second, stays unprocessed.
        /// Saves whether or not a record was found.
        /// </summary>
        private void ProcessMinimumMonthlyFee(DateTime monthToProcess, ISubscriptionData subscription, IPricingProfileData planPricing, ISelbeLixBillingRepository db)
        {
            DateTime endTime = monthToProcess.GetDateTimeForLastDayInThisMonth();
            
            ISubscriptionMinimumMonthlyFeeData mrf = db.GetMinimumMonthlyFeeForSubscription(i => i.SubscriptionId == subscription.SubscriptionId && i.PricingProfileId == planPricing.Id && i.EndTime == endTime);
            
            if (mrf != null)
            {
                mrf.IsProcessed = true;
            }
           
            db.SaveChanges();
        }

        /// <summary>
        /// Loads this subscription's unprocessed service catalog log entries for the month, marks
        /// each one by id, and saves once at the end. A null or empty list leaves nothing to mark
        /// but still saves.
        /// </summary>
        private void ProcessServiceCatalogTransactionLog(DateTime monthToProcess, ISubscriptionData subscription, IPricingProfileData planPricing, ISelbeLixBillingRepository db)
        {
            DateTime endTime = monthToProcess.GetDateTimeForLastDayInThisMonth();

            ServiceCatalogTransactionLogRepository repo = new ServiceCatalogTransactionLogRepository(db);

            List<ServiceCatalogTransactionLogOut> serviceCatalogTransactionIdsForLog = repo.GetUnprocessedServiceCatalogLogForSubscription(subscription.SubscriptionId, monthToProcess);
           
            if (!serviceCatalogTransactionIdsForLog.IsNullOrEmpty())
            {
                foreach (ServiceCatalogTransactionLogOut stLogOut in serviceCatalogTransactionIdsForLog)
                {
                    repo.MarkServiceCatalogTransactionLogAsProcessed(stLogOut.Id);
                }
            }

            db.SaveChanges();
        }

        /// <summary>
        /// Walks every summary in order. Only records with both Units and BillableUnits above zero
        /// produce lines, and each record is marked processed either way. A record's lines go in
        /// this order: the charge, then a negative unit-credit line for records without the minimum
        /// fee, then a capped negative cost-credit line. As a result, a record's cost credit sees
        /// its own unit credit already in the invoice total.
        /// </summary>
        private static void Process(ISelbeLixBillingRepository db, List<IBillingMonthlyResourceSummary> toProcessRecords, BillingInvoiceData invoiceData, bool shouldIncludeSubscriptionIdInInvoiceLineItems,
            ref DateTime maxLastProcessed, ref DateTime endDate, DateTime subCreatedTime, List<IAppSettingData> invoicePdfSettings)
        {           
            // get pdf rendering custom names
            string mrpPrefix = InvoiceGenerationHelper.GetInvoicePdfSettingValue(invoicePdfSettings, "MrpMinimumMonthlyFeeDisplayName");
            string forSubscriptionSuffix = InvoiceGenerationHelper.GetInvoicePdfSettingValue(invoicePdfSettings, "ForSubscriptionDisplayName");
            string unitsSuffix = InvoiceGenerationHelper.GetInvoicePdfSettingValue(invoicePdfSettings, "UnitsDisplayName");
            string periodPrefix = InvoiceGenerationHelper.GetInvoicePdfSettingValue(invoicePdfSettings, "PeriodDisplayName");
            foreach (IBillingMonthlyResourceSummary monthlyRsRecordIn in toProcessRecords)
            {
                if (monthlyRsRecordIn.Units > 0 && monthlyRsRecordIn.BillableUnits > 0)
                {
                    // Re-read for every billed record. A missing setting or null value gives an
                    // empty format, and DateTime.ToString with an empty format uses the general
                    // date and time pattern.
                    var dateTimeFormat = db.GetAppSetting("CsvCustomSettings", "DefaultDateFormatInCsv")?.Value ?? string.Empty;

                    DateTime recordStartDate = monthlyRsRecordIn.StartTime.GetDateTimeAtThisMonth();
                    // Keeps the latest record start seen across all billed records.
                    if (recordStartDate > maxLastProcessed)
                    {
                        maxLastProcessed = recordStartDate;
                    }
                    endDate = monthlyRsRecordIn.EndTime;
                    if (monthlyRsRecordIn.EndTime > endDate)
                    {
                        endDate = monthlyRsRecordIn.EndTime;
                    }
                    // Pricing comes from a shared cache keyed by the record's
                    // MeteredResourcePricingDataId; the same id is stored on the charge line.
                    IMeteredResourcePricingData pricing = AggregatorAgentContext.GetPriceCache(db.DbSetting).MeteredResourcePricingData[monthlyRsRecordIn.MeteredResourcePricingDataId];
                    // With the minimum monthly fee applied, the billable figures are used;
                    // otherwise the raw metered ones are used. For example, Cost 12 over Units 48
                    // gives a line of 48 units at 0.25 each.
                    decimal cost = monthlyRsRecordIn.IsMinimumMonthlyFeeApplied ? monthlyRsRecordIn.BillableCost : monthlyRsRecordIn.Cost;
                    double units = monthlyRsRecordIn.IsMinimumMonthlyFeeApplied ? monthlyRsRecordIn.BillableUnits : monthlyRsRecordIn.Units;
                    string billingPeriod = recordStartDate.ToString(dateTimeFormat) + " - " + invoiceData.InvoiceEndTime.ToString(dateTimeFormat);

                    StringBuilder desc = new StringBuilder();
                    string lineItem = string.Empty;
                    bool isResourceCostCreditApplied = false;
                    decimal appliedCostCredit = default(decimal);
                    // Minimum-fee records get the configured prefix and no credits; other records
                    // get a plain name and are checked for a resource cost credit for the month.
                    if (monthlyRsRecordIn.IsMinimumMonthlyFeeApplied)
                    {
                        lineItem = shouldIncludeSubscriptionIdInInvoiceLineItems ? mrpPrefix + " " + pricing.MeteredResourceDisplayName + " " + forSubscriptionSuffix + " " + monthlyRsRecordIn.SubscriptionId :
                            mrpPrefix + " " + pricing.MeteredResourceDisplayName;                      
                    }
                    else
                    {
                        lineItem = shouldIncludeSubscriptionIdInInvoiceLineItems ? pricing.MeteredResourceDisplayName + " " + forSubscriptionSuffix + " " + monthlyRsRecordIn.SubscriptionId :
                            pricing.MeteredResourceDisplayName ?? "";

                        // A new calculator is built and initialized for the invoice's month for
                        // each billed record; the allocation is looked up by subscription, service
                        // type, provider and resource name.
                        ResourceCreditCalculator cc = new ResourceCreditCalculator(db);
                        cc.Initialize(invoiceData.InvoiceStartTime, invoiceData.InvoiceEndTime);
                        appliedCostCredit = cc.GetResourceCreditAllocationForMonth(invoiceData.SubscriptionId, monthlyRsRecordIn.ServiceType, monthlyRsRecordIn.ProviderName,
                                                      monthlyRsRecordIn.MeteredResourceName, invoiceData.InvoiceStartTime, ResourceCreditType.CostCredit);
                        if (appliedCostCredit > 0)
                        {
                            isResourceCostCreditApplied = true;
                        }
                    }
                    // The description has three lines: name, units with unit name, and billing
                    // period. AddBillingInvoiceLineItem keeps only the first of these when the
                    // pricing has a unit display name.
                    desc.AppendLine(lineItem);
                    desc.AppendLine(string.Format("{0}: {1} {2}", unitsSuffix, units, pricing.UnitDisplayName));
                    desc.Append(periodPrefix + ": " + billingPeriod);
                    lineItem = desc.ToString();

                    var quantity = Convert.ToDecimal(units);
                    // Quantity is never zero in this division, because records without the minimum
                    // fee reach it only with Units above zero; with the minimum fee applied, the
                    // billable cost itself is used as the unit price.
                    var unitPrice = monthlyRsRecordIn.IsMinimumMonthlyFeeApplied ? monthlyRsRecordIn.BillableCost : cost / quantity;

                    var serviceType = monthlyRsRecordIn.ServiceType;
                    var provider = monthlyRsRecordIn.ProviderName;
                    InvoiceGenerationHelper.AddBillingInvoiceLineItem(lineItem, quantity, pricing.UnitDisplayName, unitPrice, cost, invoiceData, serviceType, provider, monthlyRsRecordIn.MeteredResourcePricingDataId);

                    // The returned credited cost replaces cost; the ref arguments let the helper
                    // overwrite the description, quantity and unit price locals.
                    if (!monthlyRsRecordIn.IsMinimumMonthlyFeeApplied)
                    {
                        //unit credits
                        cost = AddLineItemForUnitCredits(invoiceData, monthlyRsRecordIn, recordStartDate, pricing, shouldIncludeSubscriptionIdInInvoiceLineItems, ref billingPeriod, ref desc, ref lineItem, ref quantity, ref unitPrice, serviceType, provider, dateTimeFormat, invoicePdfSettings);
                    }

                    // cost credits
                    if (isResourceCostCreditApplied)
                    {
                        AddLineItemForResourceCostCredits(invoiceData, pricing, appliedCostCredit, shouldIncludeSubscriptionIdInInvoiceLineItems, invoicePdfSettings);
                    }
                }
                // Set for every record, including those skipped for zero units, so none is left
                // pending.
                monthlyRsRecordIn.IsProcessed = true;
            }        
        }


        /// <summary>
        /// Even if credits > total cost for the resurce, we show resource cost as a separate line item, with a negative sign
        /// </summary>
        private static decimal AddLineItemForUnitCredits(BillingInvoiceData invoiceData, IBillingMonthlyResourceSummary monthlyRSRecordIn, DateTime recordStartDate, IMeteredResourcePricingData pricing,
            bool shouldIncludeSubscriptionIdInInvoiceLineItems, ref string billingPeriod, ref StringBuilder desc, ref string lineItem,
            ref decimal quantity, ref decimal unitPrice, string serviceType, string provider, string dateTimeFormat
            , List<IAppSettingData> invoicePdfSettings)
        {
            // get pdf rendering custom names
            string forSubscriptionSuffix = InvoiceGenerationHelper.GetInvoicePdfSettingValue(invoicePdfSettings, "ForSubscriptionDisplayName");
            string unitCreditsPrefix = InvoiceGenerationHelper.GetInvoicePdfSettingValue(invoicePdfSettings, "UnitCreditsDisplayName");
            string unitsSuffix = InvoiceGenerationHelper.GetInvoicePdfSettingValue(invoicePdfSettings, "UnitsDisplayName");
            string periodPrefix = InvoiceGenerationHelper.GetInvoicePdfSettingValue(invoicePdfSettings, "PeriodDisplayName");
            decimal monthlyServiceCost;
            int daysinMonth = recordStartDate.GetDaysInMonth();

            // The credit allowance is the pricing's MonthlyUnitCredits times the hours in the
            // record's month, and credited units are capped at actual usage. With
            // MonthlyUnitCredits 1 in a 30-day month, the allowance is 720, so 1000 used units get
            // 720 credited units and 500 used units get 500.
            double allowedCredit = pricing.MonthlyUnitCredits * daysinMonth * 24;
            double unitsWithCredits = Math.Min(monthlyRSRecordIn.Units, allowedCredit);
            // Credited units are priced through the same cost calculation as usage, using the
            // record's pricing profile hierarchy and markup; this cost is the return value whether
            // or not a line is added.
            monthlyServiceCost = MeteredResourcePriceCache.CalculateCost(pricing, unitsWithCredits, monthlyRSRecordIn.PricingProfileHierarchy, monthlyRSRecordIn.MarkupPercent);

            // Only a positive credited cost produces a line. It is written with negated unit price
            // and amount and no pricing id, so it lowers the invoice total by exactly the credited
            // cost.
            if (monthlyServiceCost > 0)
            {
                billingPeriod = recordStartDate.ToString(dateTimeFormat) + " - " + invoiceData.InvoiceEndTime.ToString(dateTimeFormat);
                desc = new StringBuilder();
                string creditLineItem = shouldIncludeSubscriptionIdInInvoiceLineItems ? " " + unitCreditsPrefix + ": " + pricing.MeteredResourceDisplayName + " " + forSubscriptionSuffix + " " + monthlyRSRecordIn.SubscriptionId :
                    unitCreditsPrefix + ": " + pricing.MeteredResourceDisplayName;
                desc.AppendLine(creditLineItem ?? "");
                desc.AppendLine(string.Format("{0}: {1} {2}", unitsSuffix, unitsWithCredits, pricing.UnitDisplayName));
                desc.Append(periodPrefix + ": " + billingPeriod);
                lineItem = desc.ToString();

                quantity = Convert.ToDecimal(unitsWithCredits);
                // Quantity here is the credited units; for example, a credited cost of 180 over
                // 720 units gives 0.25 per unit.
                unitPrice = monthlyServiceCost / quantity;
                InvoiceGenerationHelper.AddBillingInvoiceLineItem(lineItem, quantity, pricing.UnitDisplayName, unitPrice * -1, monthlyServiceCost * -1, invoiceData, serviceType, provider);
            }
            return monthlyServiceCost;
        }



        /// <summary>
        /// Even if credits > total cost for the resurce, we show resource cost as a separate line item, with a negative sign
        /// </summary>
        private static void AddLineItemForResourceCostCredits(BillingInvoiceData invoiceData, IMeteredResourcePricingData pricing, decimal appliedCostCredit, bool shouldIncludeSubscriptionIdInInvoiceLineItems,
                    List<IAppSettingData> invoicePdfSettings = null)
        {
            // This is the whole invoice's running total, including lines from earlier records and
            // this record's unit credit, not just this resource's cost.
            decimal currencyInvoiceTotal = invoiceData.GetCurrentInvoiceTotal();
            // No credit line is added when the invoice is at or below zero; together with the cap
            // below, this means the line never takes the total under zero.
            if (  currencyInvoiceTotal <= 0)
            {
                return;//invoice is already 0, no need to add credit line items
            }

            if (appliedCostCredit <= 0)
            {
                return;
            }

            // get pdf rendering custom names
            string customLineItemTitle = InvoiceGenerationHelper.GetInvoicePdfSettingValue(invoicePdfSettings, "ResourceCostCreditDisplayName");
            string forSubscriptionSuffix = InvoiceGenerationHelper.GetInvoicePdfSettingValue(invoicePdfSettings, "ForSubscriptionDisplayName");
            // Caps the credit at the current total: a credit of 50 against a total of 30 adds a
            // -30 line and brings the total to zero.
            var actlAppliedCreditForResource = Math.Min(appliedCostCredit, currencyInvoiceTotal);

            // The description embeds the invoice's account user id in quotes; the subscription id
            // is appended only when the setting asks for it.
            var lineItem = customLineItemTitle + ": " + pricing.MeteredResourceDisplayName + " '" + invoiceData.AccountUserId + "'";
            if (shouldIncludeSubscriptionIdInInvoiceLineItems)
            {
                lineItem += " " + forSubscriptionSuffix + " " + invoiceData.SubscriptionId;
            }

            actlAppliedCreditForResource *= -1;
            // Written as one unit at the negated credit, with a fixed ResourceCostCredits service
            // type and provider; null units keep the description whole.
            InvoiceGenerationHelper.AddBillingInvoiceLineItem(lineItem, 1m, null, actlAppliedCreditForResource, actlAppliedCreditForResource, invoiceData,
                 "ResourceCostCredits", "ResourceCostCredits");
        }


    }
}
