/*
 * Turns stored billing invoices into user-level invoice groups. It also collapses a user's invoice
 * line items into one line per metered resource pricing (MRP) id or per description, followed by a
 * tax line and an optional user-credit line. GroupAllInvoices splits each user's ungrouped
 * invoices by invoice start time and currency. GetGroupedLineItemsByMrps fills one shared
 * dictionary in a fixed order: MRP groups, then description groups under counter keys, then tax
 * computed over those, then credits. Quantities and unit prices are recomputed per group from app
 * settings and from the monthly records in the database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Persistence.Sql.Logic;
using System.Data;
using System.Data.SqlClient;
using System.Data.Entity.Core.Objects;
using System.Data.Entity;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.DataContracts;
using Newtonsoft.Json;
using System.Security.Cryptography;
using SelbeLix.WAP.Billing.Common.Extensions;
using System.Reflection.Emit;
namespace SelbeLix.WAP.Billing.Persistence.Sql.Repositories
{
    #region Helper classes


    /// <summary>
    /// Helps with getting the configured invoice settings
    /// </summary>
    public class InvoiceSettingsHelper
    {
        public bool IsPreviousBalanceAndLatePaymentFeeApplicable { get; }

        public decimal LatePaymentChargePercentage { get; }

        public bool IsInvoiceLineItemsGroupedPerRP { get; }

        
        /// <summary>
        /// Each value is read from the "InvoiceMonthlyDataGenerator" settings section only here, so
        /// a later settings change is seen only by a new instance.
        /// </summary>
        public InvoiceSettingsHelper(ISelbeLixBillingRepository db)
        {
            IsPreviousBalanceAndLatePaymentFeeApplicable = db.GetAppSetting("InvoiceMonthlyDataGenerator", "IsPreviousBalanceAndLatePaymentFeeApplicable").Value.TryParseBool();
            LatePaymentChargePercentage = db.GetAppSetting("InvoiceMonthlyDataGenerator", "LatePaymentChargePercentage").Value.TryParseDecimal();
            IsInvoiceLineItemsGroupedPerRP = db.GetAppSetting("InvoiceMonthlyDataGenerator", "IsInvoiceLineItemsGroupedPerRP").Value.TryParseBool();
        }
    }

   
    /// <summary>
    /// Helps while mass group the invoices to user level
    /// </summary>
    internal class UserInvoiceGroupingHelper
    {
        /// <summary>
        /// Gathers and groups all invoices
        /// </summary>
        public static List<KeyValuePair<string, List<IBillingInvoiceData>>> GroupAllInvoices(IBillingDbContext db)
        {
            // User ids come from every invoice, grouped or not; a user whose invoices are all
            // grouped finds nothing below and adds no pairs.
            List<string> allUserIdWithUngroupedInvoices = db.BillingInvoices.Select(i => i.AccountUserId).Distinct().ToList();
            var groupedInvoicesWithUserId = new List<KeyValuePair<string, List<IBillingInvoiceData>>>();

            foreach (var userId in allUserIdWithUngroupedInvoices)
            {
                // Only this user's invoices not yet marked as grouped take part.
                var ungroupedUserInvoices = db.BillingInvoices.Where(s => s.AccountUserId == userId && s.IsUserInvoicesGrouped == false).ToList();
                var allCurrency = ungroupedUserInvoices.Select(i => i.ISOCurrencySymbol).Distinct().ToList();
                // These are distinct start times, not distinct months. Two start times in one
                // month each get their own groups, and the month test below puts that month's
                // invoices into both.
                var allInvoiceStartDateTime = ungroupedUserInvoices.Select(i => i.InvoiceStartTime).Distinct().ToList();
                // The outer key is a start time and the inner key a currency code. Each inner list
                // holds the invoices of that currency whose start falls in the same month as the
                // key.
                var invoicesGroupedByCurrency = new Dictionary<DateTime, Dictionary<string, List<IBillingInvoiceData>>>();
                foreach (var startDateTime in allInvoiceStartDateTime)
                {
                    var invoices = new Dictionary<string, List<IBillingInvoiceData>>();
                    foreach (var cur in allCurrency)
                    {
                        var groupedInvoices = new List<IBillingInvoiceData>();
                        foreach (var ungroupedUI in ungroupedUserInvoices)
                        {
                            if (ungroupedUI.ISOCurrencySymbol.Equals(cur) && ungroupedUI.InvoiceStartTime.IsOfSameMonth(startDateTime))
                            {
                                groupedInvoices.Add(ungroupedUI);
                            }
                        }
                        // A currency with no invoice in this month still gets an entry with an
                        // empty list. Example: USD invoices in January and EUR only in February
                        // give four lists, two of them empty.
                        invoices.Add(cur, groupedInvoices);
                    }
                    invoicesGroupedByCurrency.Add(startDateTime, invoices);
                }


                foreach (var invoicesGroupByCurrency in invoicesGroupedByCurrency)
                {

                    foreach (var invoices in invoicesGroupByCurrency.Value)
                    {
                        
                        // Every list, empty ones included, becomes its own pair with the user id,
                        // so one user can appear many times in the result.
                        groupedInvoicesWithUserId.Add(new KeyValuePair<string, List<IBillingInvoiceData>>(userId, invoices.Value));
                    }
                }
            }

            return groupedInvoicesWithUserId;
        }

        /// <summary>
        /// Groups the user's invoice line items by metered resource pricing
        /// </summary>
        public static Dictionary<long?, IBillingInvoiceLineItemData> GetGroupedLineItemsByMrps(List<IBillingInvoiceLineItemData> allInvoiceLineItems, string userId, IBillingDbContext db)
        {
            // Shared output filled by the helpers below. Keys are MRP ids, then counter values for
            // description groups, then Count + 1 for the tax and credit lines.
            var groupedInvoiceByMrpId = new Dictionary<long?, IBillingInvoiceLineItemData>();
            var allMrpIds = new List<long?>();
            var lineItemsWithNoMrp = new List<string>();

            foreach (var invoiceLineItem in allInvoiceLineItems)
            {

                //Grouping those items, which has MRP id
                if (invoiceLineItem.MeteredResourcePricingDataId.HasValue && !allMrpIds.Contains(invoiceLineItem.MeteredResourcePricingDataId))
                {
                    // Collects each distinct MRP id once, in order of first appearance.
                    allMrpIds.Add(invoiceLineItem.MeteredResourcePricingDataId);
                }
                //Grouping those which doesn't have MRP id
                if (!invoiceLineItem.MeteredResourcePricingDataId.HasValue && !lineItemsWithNoMrp.Contains(invoiceLineItem.Description) && !invoiceLineItem.Description.Contains("Tax") && !invoiceLineItem.Description.Contains("Credits of User"))
                {
                    // Tax and user-credit items are left out here because they are rebuilt as
                    // single lines further down; each description is kept once.
                    lineItemsWithNoMrp.Add(invoiceLineItem.Description);
                }
            }
            // Order matters: the tax below is computed from the amounts already in the dictionary,
            // so the MRP and description groups must be added first.
            GetGroupedLineItemsWhichHasMrpId(allInvoiceLineItems, userId, db, groupedInvoiceByMrpId, allMrpIds);
            GetGroupedLineItemsThatDoesNotHaveMrpId(allInvoiceLineItems, userId, db, groupedInvoiceByMrpId, lineItemsWithNoMrp);

            // The period comes from the first line item, so the list must be non-empty and that
            // item must have a StartTime. The end is the last day of that month at end of day.
            var start = allInvoiceLineItems.FirstOrDefault().StartTime.Value;
            var end = start.GetDateTimeForLastDayInThisMonth().GetDateTimeAtEndOfDay();
            GetTaxLineItem(db, groupedInvoiceByMrpId, start, end);
            // Existing credit items are summed into one amount, e.g. -10 and -5 give -15, which is
            // passed on as a single credit line.
            var userCreditAmount = allInvoiceLineItems.Where(x => x.Description.Contains("Credits of User")).Sum(i => i.Amount);
            GetUserCreditsLineItem(userId, groupedInvoiceByMrpId, start, end, userCreditAmount);
            groupedInvoiceByMrpId.Reverse();

            return groupedInvoiceByMrpId;
        }

        

        /// <summary>
        /// get the grouped user Credit line item
        /// </summary>
        private static void GetUserCreditsLineItem(string userId, Dictionary<long?, IBillingInvoiceLineItemData> groupedInvoiceByMrpId, DateTime start, DateTime end, decimal userCreditAmount)
        {
            //adding user credit as line item
            if (userCreditAmount != 0)
            {
                var userCreditLineItem = new BillingInvoiceLineItemOut();
                userCreditLineItem.Description = "Credits of User '" + userId + "'";
                userCreditLineItem.Amount = userCreditAmount;
                userCreditLineItem.ServiceType = userCreditLineItem.Provider = "UserCredits";
                userCreditLineItem.StartTime = start;
                userCreditLineItem.EndTime = end;
                // Added after the tax line, so credits are not part of the tax base; Count + 1
                // follows the number of entries already present.
                groupedInvoiceByMrpId.Add(groupedInvoiceByMrpId.Count + 1, userCreditLineItem);
            }
        }

        /// <summary>
        /// Get the grouped tax line item
        /// </summary>
        private static void GetTaxLineItem(IBillingDbContext db, Dictionary<long?, IBillingInvoiceLineItemData> groupedInvoiceByMrpId, DateTime start, DateTime end)
        {
            var taxLineItem = new BillingInvoiceLineItemOut();
            // The tax base is the sum of all lines present at call time, that is, the MRP and
            // description groups.
            var totalAmount = groupedInvoiceByMrpId.Sum(x => x.Value.Amount);

            // ComputeTax supplies both the rate shown in the description and the tax amount.
            var taxInfo = TaxRateInfo.ComputeTax(db, totalAmount, true);
            taxLineItem.Description = $"Standard Tax ({taxInfo.TaxRate} %)";
            taxLineItem.Amount = taxInfo.TaxAmount;
            taxLineItem.ServiceType = taxLineItem.Provider = "Tax";
            taxLineItem.StartTime = start;
            taxLineItem.EndTime = end;
            // The tax line is added even when the computed tax is zero.
            groupedInvoiceByMrpId.Add(groupedInvoiceByMrpId.Count + 1, taxLineItem);
        }

        /// <summary>
        /// Get the grouped line items which has mrp id
        /// </summary>
        private static void GetGroupedLineItemsWhichHasMrpId(List<IBillingInvoiceLineItemData> allInvoiceLineItems, string userId,
            IBillingDbContext db, Dictionary<long?, IBillingInvoiceLineItemData> groupedInvoiceByMrpId, List<long?> mrpIds)
        {
            //Grouping using MRP id
            foreach (var mrpId in mrpIds)
            {
                var lineItemList = new List<IBillingInvoiceLineItemData>();
                foreach (var invoiceLineItem in allInvoiceLineItems)
                {
                    // Equals on long? compares by value, so every item with this MRP id is
                    // gathered, whichever invoice it came from.
                    if (invoiceLineItem.MeteredResourcePricingDataId.Equals(mrpId))
                    {
                        lineItemList.Add(invoiceLineItem);
                    }
                }

                // An id already in the dictionary is not replaced.
                if (!groupedInvoiceByMrpId.ContainsKey(mrpId))
                {
                    var lineItem = GetLineItemForMrp(lineItemList, userId, db);
                    groupedInvoiceByMrpId.Add(mrpId, lineItem);
                }
            }
        }


        /// <summary>
        /// Get the grouped line items which does not have mrp id
        /// </summary>
        private static void GetGroupedLineItemsThatDoesNotHaveMrpId(List<IBillingInvoiceLineItemData> allInvoiceLineItems, string userId,
           IBillingDbContext db, Dictionary<long?, IBillingInvoiceLineItemData> groupedInvoiceByMrpId, List<string> lineItemsWithNoMrp)
        {
            //Grouping those items, which does not have MRP id
            long fakeMrpId = 0;
            foreach (var lineItemWithNoMrp in lineItemsWithNoMrp)
            {
                // The counter starts at 1 and rises once per distinct description, giving keys 1,
                // 2, 3 in the order the descriptions first appeared.
                fakeMrpId += 1;
                var lineItemList = new List<IBillingInvoiceLineItemData>();
                foreach (var invoiceLineItem in allInvoiceLineItems)
                {
                    // Matching ignores case, so descriptions differing only in case end up in the
                    // same group.
                    if (invoiceLineItem.Description.EqualsIgnoreCaseInvarientCulture(lineItemWithNoMrp))
                    {
                        lineItemList.Add(invoiceLineItem);
                    }
                }

                // If the counter value is already a key, for example an MRP id with the same
                // number, this description group is not added.
                if (!groupedInvoiceByMrpId.ContainsKey(fakeMrpId))
                {
                    var lineItem = GetLineItemForMrp(lineItemList, userId, db, false);
                    groupedInvoiceByMrpId.Add(fakeMrpId, lineItem);
                }
            }
        }


        /// <summary>
        /// Builds one line item out of the given line items
        /// </summary>
        private static IBillingInvoiceLineItemData GetLineItemForMrp(List<IBillingInvoiceLineItemData> lineItemDataList, string userId, IBillingDbContext db, bool hasMrp = true)
        {
            // Built from the first item, so the list must be non-empty; that item's StartTime
            // fixes the month. Quantity, unit price and amount are set below.
            var lineItem = new BillingInvoiceLineItemOut(lineItemDataList.First());
            var startDate = lineItem.StartTime.Value;
            var endDate = startDate.GetDateTimeForLastDayInThisMonth().GetDateTimeAtEndOfDay();
            var daysInMonth = startDate.GetDaysInMonth();
            // Three settings steer the calculation: whether valid days replace the days in the
            // month, whether the MRP unit price is prorated over those days, and whether fixed-fee
            // add-ons are prorated.
            var IsComputeValidDaysForTierDiscount = db.GetAppSetting("TierDiscount", "IsComputeValidDaysForTierDiscount").Value.TryParseBool();
            var IsProrateMrpUnitPriceForValidDays = (db.GetAppSetting("TierDiscount", "IsProrateMrpUnitPriceForValidDays")?.Value).TryParseBool();
            var IsProrateFixedFeeAddOns = db.GetAppSetting("MonthlyFixedFee", "ProrateFixedFeeAddOns").Value.TryParseBool();

            var unitprice = 0m;
            var totalQty = lineItemDataList.Sum(i => i.Quantity);

            if (hasMrp)
            {
                var mrpData = db.GetMeteredPricingData(lineItem.MeteredResourcePricingDataId.Value);
                if (mrpData.ServiceType.EqualsIgnoreCaseInvarientCulture("FixedFeeAddOn"))
                {
                    // Fixed-fee add-ons count items instead of summing quantities: three items
                    // give a quantity of 3 at the first item's unit price.
                    totalQty = lineItemDataList.Count();
                    unitprice = lineItemDataList.FirstOrDefault().UnitPrice;
                }
                else
                {
                    if(IsComputeValidDaysForTierDiscount)
                    {
                        // With the setting on, the day count becomes the largest Count among the
                        // user's monthly records for this MRP in the month.
                        daysInMonth = GetValidDays(userId, mrpData.Id, db, startDate, endDate);
                    }
                    // Divides the summed quantity by the hours in the counted days, e.g. 1440 over
                    // 30 days gives 1440 / 720 = 2.
                    totalQty = GetQuantity(totalQty, daysInMonth);
                }
                // The calculator gets the quantity, day count and settings and returns the final
                // unit price. For resources that are not fixed-fee add-ons, the price passed in is
                // still 0.
                unitprice = TierDiscountCalculator.GetAdjustedMonthlyUnitPrice(totalQty, daysInMonth, unitprice, IsProrateFixedFeeAddOns, startDate, mrpData, IsProrateMrpUnitPriceForValidDays);
                
                
            }
            else
            {
                // Without an MRP, the unit price is the sum of item unit prices over total
                // quantity. For example, prices 4 and 6 with quantities 1 and 1 give 10 / 2 = 5. A
                // zero total quantity throws DivideByZeroException.
                unitprice = lineItemDataList.Sum(i => i.UnitPrice) / totalQty;
            }

            lineItem.Quantity = totalQty;
            lineItem.UnitPrice = unitprice;
            // The amount is recomputed from the final quantity and unit price, not summed from the
            // items.
            lineItem.Amount = totalQty * unitprice;
            return lineItem;
        }

        /// <summary>
        /// Gets the quantity
        /// </summary>
        public static decimal GetQuantity(decimal quantity, int validDays)
        {
            // A validDays of 0 makes the divisor 0 and throws DivideByZeroException.
            return quantity / (validDays * 24);
        }
        /// <summary>
        /// Gets valid days
        /// </summary>
        public static int GetValidDays(string userId, long? mrpId,IBillingDbContext db, DateTime start, DateTime end)
        {
            var allSubIds = db.GetSubscriptionIdsOfUser(userId).ToList();
            // Only records lying fully between start and end count. Filtering runs in the query,
            // and Count is read after loading.
            var validDaysList = db.BillingMonthlyRecords.Where(i => allSubIds.Contains(i.SubscriptionId) && i.MeteredResourcePricingDataId == mrpId 
            && i.StartTime >= start && i.EndTime <=end)
                .ToList()
                .Select(s => s.Count);
            // At least one record must match, since Max over an empty sequence throws
            // InvalidOperationException.
            return validDaysList.Max();
        }
    }
    #endregion
}
