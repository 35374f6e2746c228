/*
 * Carries a year and month selection plus a flag to include all subscriptions. It compares by
 * value on all three fields, so equal selections match as dictionary keys. It can also turn itself
 * into a date or a URL query string.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Web;

namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    public class BillingCyclePeriodInput
    {
        public int Year { get; set; }

        public int Month { get; set; }

        public bool IsIncludeAllSubscriptions { get; set; }

        public BillingCyclePeriodInput()
        {

        }

        public BillingCyclePeriodInput(int year, int month)
        {
            Year = year;
            Month = month;
        }

        /// <summary>
        /// Builds the first day of the selected month. The parameterless constructor leaves Year
        /// and Month at 0, and DateTime throws ArgumentOutOfRangeException until both are set to
        /// valid values.
        /// </summary>
        public DateTime GetDateTime()
        {
            return new DateTime(Year, Month, 1);
        }

        public override bool Equals(object obj)
        {
            var input = obj as BillingCyclePeriodInput;
            if (input == null)
            {
                return false;
            }

            return input.Year == Year
                && input.Month == Month
                && input.IsIncludeAllSubscriptions == IsIncludeAllSubscriptions;
        }

        /// <summary>
        /// Combines the same three fields that Equals compares, multiplying by 397 and XOR-ing each
        /// step. Keep the two methods in step when adding a field.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = Year.GetHashCode();
            hash = (hash * 397) ^ Month.GetHashCode();
            hash = (hash * 397) ^ IsIncludeAllSubscriptions.GetHashCode();
            return hash;
        }

        /// <summary>
        /// Each value is formatted with the invariant culture and URL-encoded. Month 3 with the
        /// flag on yields "Year=…&amp;Month=3&amp;IsIncludeAllSubscriptions=True", since a bool
        /// prints as True or False.
        /// </summary>
        public string AsQueryString()
        {
            var parts = new List<string>();
            parts.Add("Year=" + HttpUtility.UrlEncode(Year.ToString(CultureInfo.InvariantCulture)));
            parts.Add("Month=" + HttpUtility.UrlEncode(Month.ToString(CultureInfo.InvariantCulture)));
            parts.Add("IsIncludeAllSubscriptions=" + HttpUtility.UrlEncode(IsIncludeAllSubscriptions.ToString(CultureInfo.InvariantCulture)));

            return string.Join("&", parts);
        }
    }
}
