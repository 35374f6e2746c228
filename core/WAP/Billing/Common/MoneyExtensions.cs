using System;
using System.Globalization;

namespace SelbeLix.WAP.Billing.Common
{
    public static class MoneyExtensions
    {
        /// <summary>
        /// An amount as shown to users: sign, currency symbol, then the amount rounded to the
        /// given decimals with thousands separators, e.g. "-$1,234.50".
        /// </summary>
        public static string GetMoneyString(this decimal amount, string currencySymbol, int decimals)
        {
            var rounded = amount.RoundDecimal(decimals);
            return (rounded < 0 ? "-" : "") + currencySymbol + Math.Abs(rounded).ToString("N" + decimals, CultureInfo.InvariantCulture);
        }
    }
}
