using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace SelbeLix
{
    /// <summary>
    /// Lenient parsing and splitting of setting and record values, reachable from every SelbeLix
    /// namespace: a value that is missing or does not parse gives the default.
    /// </summary>
    public static class StringExtenstions
    {
        public static string FormatCurrentCulture(string format, params object[] args)
        {
            return WAP.Common.SelbeLixExtensions.FormatCurrentCulture(format, args);
        }

        public static int TryParseInt(this string value, int defaultValue = 0)
        {
            int result;
            return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : defaultValue;
        }

        public static long TryParseLong(this string value, long defaultValue = 0)
        {
            long result;
            return long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : defaultValue;
        }

        public static decimal TryParseDecimal(this string value, decimal defaultValue = 0m)
        {
            decimal result;
            return decimal.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out result) ? result : defaultValue;
        }

        public static double TryParseDouble(this string value, double defaultValue = 0d)
        {
            double result;
            return double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out result) ? result : defaultValue;
        }

        public static bool TryParseBool(this string value, bool defaultValue = false)
        {
            bool result;
            return bool.TryParse(value != null ? value.Trim() : null, out result) ? result : defaultValue;
        }

        /// <summary>
        /// Enum names are matched ignoring case; numbers are accepted as Enum.TryParse does.
        /// </summary>
        public static T TryParseEnum<T>(this string value, T defaultValue) where T : struct
        {
            T result;
            return Enum.TryParse(value, true, out result) ? result : defaultValue;
        }

        /// <summary>
        /// Rounds a money amount, halves away from zero.
        /// </summary>
        public static decimal RoundDecimal(this decimal value, int decimals = 2)
        {
            return Math.Round(value, decimals, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Splits on the separators and drops empty parts (entries are not trimmed); null or
        /// empty text gives an empty list.
        /// </summary>
        public static List<string> SplitX(this string value, params char[] separators)
        {
            if (string.IsNullOrEmpty(value))
            {
                return new List<string>();
            }
            return value.Split(separators, StringSplitOptions.RemoveEmptyEntries).ToList();
        }

        public static List<string> SplitX(this string value, params string[] separators)
        {
            if (string.IsNullOrEmpty(value))
            {
                return new List<string>();
            }
            return value.Split(separators, StringSplitOptions.RemoveEmptyEntries).ToList();
        }

        /// <summary>
        /// Text equality ignoring case under the invariant culture (two nulls are equal).
        /// </summary>
        public static bool EqualsIgnoreCaseInvarientCulture(this string value, string other)
        {
            return string.Equals(value, other, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// True for null and for a text or sequence without elements.
        /// </summary>
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> items)
        {
            return items == null || !items.Any();
        }
    }
}
