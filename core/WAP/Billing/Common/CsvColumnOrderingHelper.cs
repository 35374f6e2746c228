/*
 * Writes a sequence of row objects as CSV bytes whose columns follow a caller-given order, each
 * entry naming a source column with an optional display header. GetCsvColumnHeader parses that
 * order once into parallel lists of source names and display names, and those lists drive every
 * row. For invoice rows, a value in SubscriptionProperties keyed by the display name takes
 * priority. Otherwise the value comes from a property whose name matches the source name,
 * formatted by type per the CSV settings.
 */
namespace SelbeLix.WAP.Billing.Common
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using SelbeLix.WAP.Billing.Common.DataContracts;

    public class CsvColumnOrderingHelper
    {
        public static Byte[] GetCsvFileContentBytes(List<String> colOrder, PropertyInfo[] props, IEnumerable<Object> rows, DefaultCsvSettingsOut csvSettings)
        {
            List<String> colHeaderList = new List<String>();
            List<String> colUserDefinedHeaderList = new List<String>();
            Byte[] returnBytes;
            MemoryStream ms = new MemoryStream();
            using (var sw = new StreamWriter(ms))
            {
                // Fills colHeaderList and colUserDefinedHeaderList as a side effect; both have one
                // entry per column in the same order and are indexed together below.
                String headerCsvLine = GetCsvColumnHeader(colOrder, colHeaderList, colUserDefinedHeaderList);//Gets the column header
                sw.WriteLine(headerCsvLine);
                foreach (Object row in rows)
                {
                    //If Data is from Billing Invoice, we should check the column order list field first in the SubscriptionProperties Dictionary. If the field does not match then we get it from PropertyInfo
                    BillingInvoiceOut reportResult = row as BillingInvoiceOut;
                    BillingUserInvoiceOut userResult = row as BillingUserInvoiceOut;
                    String csvLine = String.Empty;
                    for (int rIndex = 0; rIndex < colHeaderList.Count; rIndex++)
                    {
                        String columnName = colUserDefinedHeaderList[rIndex].Trim();//Columns defined by end-user
                        // The lookup key here is the display header, not the source column name.
                        if ((reportResult != null && reportResult.SubscriptionProperties != null && reportResult.SubscriptionProperties.ContainsKey(columnName)))
                        {
                            csvLine += reportResult.SubscriptionProperties[columnName];
                        }
                        else if (userResult != null && userResult.SubscriptionProperties != null && userResult.SubscriptionProperties.ContainsKey(columnName))
                        {
                            csvLine += userResult.SubscriptionProperties[columnName];
                        }
                        else
                        {
                            // Property names are matched case-insensitively. With no matching
                            // property the field stays empty, but its separating comma is still
                            // written.
                            columnName = colHeaderList[rIndex].Trim();//Columns from source
                            var onlyProperty = props.FirstOrDefault(p => p.Name.EqualsIgnoreCaseInvarientCulture(columnName));
                            if (onlyProperty != null)
                            {
                                object tempPropValue = onlyProperty.GetValue(row);//fetch the value of the current iterated propinfo
                                String stringHolder = String.Empty;
                                // Nullable property types give TypeCode.Object, so nullable dates
                                // and numbers fall through to ToString without formatting or
                                // rounding.
                                TypeCode typeCode = Type.GetTypeCode(onlyProperty.PropertyType);
                                if (tempPropValue != null)
                                {
                                    switch (typeCode)
                                    {
                                        case TypeCode.DateTime:
                                            stringHolder = ((DateTime)tempPropValue).ToString(csvSettings.DateFormatInCsv);
                                            break;
                                        case TypeCode.Decimal:
                                        case TypeCode.Double:
                                            // Decimals are converted to double before rounding.
                                            // With DecimalRoundOffInCsv 2, a value of 3.14159
                                            // becomes 3.14 and is written as "3.14" in quotes
                                            // unless RemoveQuotesForDecimalsInCsv is set.
                                            Double roundoffpropValue = Math.Round(Convert.ToDouble(tempPropValue), csvSettings.DecimalRoundOffInCsv);
                                            stringHolder = csvSettings.RemoveQuotesForDecimalsInCsv ? roundoffpropValue.ToString() : "\"" + roundoffpropValue + "\"";
                                            break;
                                        default:
                                            stringHolder = tempPropValue != null ? tempPropValue.ToString() : null;
                                            break;
                                    }
                                }
                                csvLine += stringHolder;
                            }
                        }
                        // A comma follows every field except the last, so three columns give two
                        // commas.
                        csvLine += rIndex < colHeaderList.Count - 1 ? (String.Format(",")) : string.Empty;    // Remove extra comma at end of string
                    }
                    sw.WriteLine(csvLine);
                }
                // The writer is flushed so its buffered text reaches the memory stream before
                // ToArray copies it, since disposal happens only after this.
                sw.Flush();
                ms.Flush();
                ms.Position = 0;
                returnBytes = ms.ToArray();
            }
            return returnBytes;
        }

        /// <summary>
        /// For colOrder ["Amount", "Name:Customer Name"] this returns "Amount,Customer Name", with
        /// source names ["Amount", "Name"] and display names ["Amount", "Customer Name"]. With more
        /// than one colon, only the first two parts are used.
        /// </summary>
        private static string GetCsvColumnHeader(List<string> colOrder, List<string> colHeaderList, List<string> colUserDefinedHeaderList)
        {
            String csvLine = String.Empty;
            for (int i = 0; i < colOrder.Count; i++)
            {
                if (colOrder[i].Contains(":"))
                {
                    String[] temphEADER = colOrder[i].Split(':');
                    csvLine += temphEADER[1]; //User defined header, eg:eDITORDER:Customer Name
                    colUserDefinedHeaderList.Add(temphEADER[1]);
                    colHeaderList.Add(temphEADER[0]);
                }
                else
                {
                    csvLine += colOrder[i];
                    colUserDefinedHeaderList.Add(colOrder[i]);
                    colHeaderList.Add(colOrder[i]);
                }
                csvLine += i < colOrder.Count - 1 ? (String.Format(",")) : string.Empty;
            }
            return csvLine;
        }
    }
}
