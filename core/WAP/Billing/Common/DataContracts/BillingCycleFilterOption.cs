/*
 * Describes one choice in a billing-cycle filter, either a month or a quarter of a given year, and
 * builds its label from those three properties.
 */
using System;
using System.Globalization;

namespace SelbeLix.WAP.Billing.Common.DataContracts
{
    public class BillingCycleFilterOption
    {
        public bool IsQuarter { get; set; }

        public int MonthOrQuarter { get; set; }

        public int Year { get; set; }
        public string DisplayName
        {
            get
            {
                if (IsQuarter)
                {
                    // A quarter is stored as the first month of that quarter. So 1, 4, 7 and 10
                    // give Q1 to Q4, and 7 produces "Q3 (Year)". Any other value with IsQuarter
                    // set falls back to the year alone.
                    switch (MonthOrQuarter)
                    {
                        case 1: return String.Format("Q1 ({0})", Year);
                        case 4: return String.Format("Q2 ({0})", Year);
                        case 7: return String.Format("Q3 ({0})", Year);
                        case 10: return String.Format("Q4 ({0})", Year);
                        default: return String.Format("{0}", Year);
                    }
                }
                // The month name comes from the current culture, so in an English culture 3 gives
                // "March (Year)". GetMonthName throws for values above 13. Zero or negative values
                // skip this line and show the year only.
                if (MonthOrQuarter > 0) return String.Format("{0} ({1})",
                                              DateTimeFormatInfo.CurrentInfo.GetMonthName(MonthOrQuarter), Year);

                return String.Format("{0}", Year);
            }
        }

    }
}
