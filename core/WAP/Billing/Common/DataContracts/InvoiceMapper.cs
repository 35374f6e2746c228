/*
 * Converts billing invoice data into the CustomerInvoice shape of the payment contracts, and turns
 * line items into editable text and back. The two MapTo...LineItemOut methods render each item
 * through GetInvoiceLineItemDescription, and MapToBillingInvoiceLineItemDict keys amounts by that
 * text. MapInvoiceLineItem, with TryParseLineItem, reads such a key back into name, quantity,
 * units and period, so the layout written and the layout parsed must stay in step.
 */
namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    using SelbeLix.Payment.Contracts.DataContracts;
    using SelbeLix.Payment.Contracts.Interfaces;
    using SelbeLix.WAP.Billing.Common.Contracts;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Text;

    internal class InvoiceMapper
    {
        /// <summary>
        /// Runs DataMapper.Map first, then sets the total, the currency and the line items
        /// explicitly, so these assignments win over anything the mapper wrote.
        /// </summary>
        internal static CustomerInvoice MapToCustomerInvoice(IBillingInvoiceData tenantInvoiceData)
        {
            CustomerInvoice customerInvoice = new CustomerInvoice { LineItems = new List<ICustomerInvoiceLineItem>() };
            DataMapper.Map<IBillingInvoiceData, CustomerInvoice>(tenantInvoiceData, customerInvoice);

            // Rounds to two decimals with ties away from zero: 10.125 becomes 10.13 and -10.125
            // becomes -10.13, where banker's rounding would give 10.12.
            decimal totalAmount = Math.Round(tenantInvoiceData.GetCurrentInvoiceTotal(), 2, MidpointRounding.AwayFromZero);
            customerInvoice.TotalAmount = totalAmount;
            customerInvoice.IsoCurrencySymbol = tenantInvoiceData.ISOCurrencySymbol;

            DateTime invoiceStartTime = tenantInvoiceData.InvoiceStartTime;
            DateTime invoiceEndTime = tenantInvoiceData.InvoiceEndTime;

            foreach (IBillingInvoiceLineItemData lineItemData in tenantInvoiceData.InvoiceLineItems)
            {
                CustomerInvoiceLineItem lineItem = new CustomerInvoiceLineItem
                {
                    Name = lineItemData.Description,
                    Quantity = lineItemData.Quantity,
                    QuantityUnits = lineItemData.Units,
                    UnitPrice = lineItemData.UnitPrice
                };

                // Only unit-based items get a period, and that period spans the whole invoice, not
                // the single item; items without units leave Period unset.
                if (!string.IsNullOrEmpty(lineItemData.Units))
                {
                    lineItem.Period = invoiceStartTime.ToShortDateString() + " - " + invoiceEndTime.ToShortDateString();
                }

                customerInvoice.LineItems.Add(lineItem);
            }

            return customerInvoice;
        }

        /// <summary>
        /// Same steps as MapToCustomerInvoice, but over user invoice data, its user total and
        /// UserInvoiceLineItems.
        /// </summary>
        internal static CustomerInvoice MapUserInvoiceToCustomerInvoice(IBillingUserInvoiceData tenantInvoiceData)
        {
            CustomerInvoice customerInvoice = new CustomerInvoice { LineItems = new List<ICustomerInvoiceLineItem>() };
            DataMapper.Map<IBillingUserInvoiceData, CustomerInvoice>(tenantInvoiceData, customerInvoice);

            decimal totalAmount = Math.Round(tenantInvoiceData.GetCurrentUserInvoiceTotal(), 2, MidpointRounding.AwayFromZero);
            customerInvoice.TotalAmount = totalAmount;
            customerInvoice.IsoCurrencySymbol = tenantInvoiceData.ISOCurrencySymbol;

            DateTime invoiceStartTime = tenantInvoiceData.InvoiceStartTime;
            DateTime invoiceEndTime = tenantInvoiceData.InvoiceEndTime;

            foreach (IBillingUserInvoiceLineItemData lineItemData in tenantInvoiceData.UserInvoiceLineItems)
            {
                CustomerInvoiceLineItem lineItem = new CustomerInvoiceLineItem
                {
                    Name = lineItemData.Description,
                    Quantity = lineItemData.Quantity,
                    QuantityUnits = lineItemData.Units,
                    UnitPrice = lineItemData.UnitPrice
                };

                if (!string.IsNullOrEmpty(lineItemData.Units))
                {
                    lineItem.Period = invoiceStartTime.ToShortDateString() + " - " + invoiceEndTime.ToShortDateString();
                }

                customerInvoice.LineItems.Add(lineItem);
            }

            return customerInvoice;
        }

        /// <summary>
        /// Rebuilds a line item from a text key and its amount. Keys in the Units/Period layout are
        /// parsed; any other key becomes one item named by the whole key.
        /// </summary>
        internal static CustomerInvoiceLineItem MapInvoiceLineItem(KeyValuePair<string, decimal> lineItem)
        {
            CustomerInvoiceLineItem customerLineItem = TryParseLineItem(lineItem.Key);
            if (customerLineItem == null)
            {
                customerLineItem = new CustomerInvoiceLineItem { Name = lineItem.Key, Quantity = 1m };
            }

            // The stored value is the line total, so the unit price is the total divided by the
            // quantity: 12.00 with quantity 4 gives 3.00. A zero quantity would divide by zero, so
            // the total is used as the unit price instead.
            customerLineItem.UnitPrice = customerLineItem.Quantity == 0m ? lineItem.Value : lineItem.Value / customerLineItem.Quantity;
            return customerLineItem;
        }

        /// <summary>
        /// Returns null unless the text has exactly three non-empty lines, with the second starting
        /// "Units:" and the third "Period:".
        /// </summary>
        internal static CustomerInvoiceLineItem TryParseLineItem(string lineItem)
        {
            CustomerInvoiceLineItem customerLineItem = new CustomerInvoiceLineItem();
            // Splitting on both CR and LF with empty entries removed makes CRLF, LF and CR line
            // ends give the same lines, and it drops the trailing newline left by AppendLine.
            string[] lines = lineItem.Split("\r\n".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

            if (lines.Length == 3 && lines[1].StartsWith("Units:") && lines[2].StartsWith("Period:"))
            {
                customerLineItem.Name = lines[0];

                // The units line is split on spaces: "Units: 5 GB" gives ["Units:", "5", "GB"].
                // Index 1 is the quantity, parsed with the current culture.
                string[] unitParts = lines[1].Split(" ".ToCharArray());
                decimal quantity = decimal.Parse(unitParts[1], CultureInfo.CurrentCulture);
                customerLineItem.Quantity = quantity;

                // Joining the remaining parts keeps multi-word units, so "Units: 2 core hours"
                // yields "core hours".
                if (unitParts.Length > 2)
                {
                    customerLineItem.QuantityUnits = string.Join(" ", unitParts.Skip(2));
                }

                customerLineItem.Period = lines[2].Split(':')[1].Trim();
                return customerLineItem;
            }

            return null;
        }

        /// <summary>
        /// Returns an empty list for null input. Every item's text uses the same billing period,
        /// derived from StartDate.
        /// </summary>
        internal static List<BillingInvoiceLineItemOut> MapToBillingInvoiceLineItemOut(IEnumerable<IBillingInvoiceLineItemData> invoiceLineItems, DateTime StartDate)
        {
            List<BillingInvoiceLineItemOut> lineItemsOut = new List<BillingInvoiceLineItemOut>();
            if (invoiceLineItems == null)
            {
                return lineItemsOut;
            }

            // The period runs one month less a day: a start on the 15th ends on the 14th of the
            // next month.
            DateTime endDate = StartDate.AddMonths(1).AddDays(-1);
            string billingPeriod = StartDate.ToShortDateString() + " - " + endDate.ToShortDateString();

            foreach (IBillingInvoiceLineItemData lineItemData in invoiceLineItems)
            {
                BillingInvoiceLineItemOut lineItemOut = new BillingInvoiceLineItemOut(lineItemData);
                lineItemOut.EditViewInvoiceLineItem = GetInvoiceLineItemDescription(lineItemData.Description, lineItemData.Quantity, lineItemData.Units, billingPeriod);
                lineItemsOut.Add(lineItemOut);
            }

            return lineItemsOut;
        }

        internal static List<BillingUserInvoiceLineItemOut> MapToBillingUserInvoiceLineItemOut(IEnumerable<IBillingUserInvoiceLineItemData> userInvoiceLineItems, DateTime StartDate)
        {
            List<BillingUserInvoiceLineItemOut> lineItemsOut = new List<BillingUserInvoiceLineItemOut>();
            if (userInvoiceLineItems == null)
            {
                return lineItemsOut;
            }

            DateTime endDate = StartDate.AddMonths(1).AddDays(-1);
            string billingPeriod = StartDate.ToShortDateString() + " - " + endDate.ToShortDateString();

            foreach (IBillingUserInvoiceLineItemData lineItemData in userInvoiceLineItems)
            {
                BillingUserInvoiceLineItemOut lineItemOut = new BillingUserInvoiceLineItemOut(lineItemData);
                lineItemOut.EditViewInvoiceLineItem = GetInvoiceLineItemDescription(lineItemData.Description, lineItemData.Quantity, lineItemData.Units, billingPeriod);
                lineItemsOut.Add(lineItemOut);
            }

            return lineItemsOut;
        }

        /// <summary>
        /// Keys amounts by their display text, which MapInvoiceLineItem can later parse.
        /// Dictionary.Add throws if two items produce identical text.
        /// </summary>
        internal static Dictionary<string, decimal> MapToBillingInvoiceLineItemDict(List<BillingInvoiceLineItemOut> invoiceLineItems)
        {
            Dictionary<string, decimal> lineItemDict = new Dictionary<string, decimal>();
            foreach (BillingInvoiceLineItemOut lineItem in invoiceLineItems)
            {
                lineItemDict.Add(lineItem.EditViewInvoiceLineItem, lineItem.Amount);
            }

            return lineItemDict;
        }

        /// <summary>
        /// Returns the bare description when units are empty. Otherwise it writes three lines, each
        /// ended by AppendLine: the description, "Units: quantity units" and "Period:
        /// billingPeriod", the layout TryParseLineItem expects.
        /// </summary>
        internal static string GetInvoiceLineItemDescription(string description, decimal quantity, string units, string billingPeriod)
        {
            if (string.IsNullOrEmpty(units))
            {
                return description;
            }

            StringBuilder builder = new StringBuilder();
            builder.AppendLine(description);
            // string.Format renders the quantity with the current culture, matching the
            // current-culture parse in TryParseLineItem; 5 and "GB" give "Units: 5 GB".
            string unitsLine = string.Format("Units: {0} {1}", quantity, units);
            builder.AppendLine(unitsLine);
            builder.AppendLine("Period: " + billingPeriod);
            return builder.ToString();
        }
    }
}
