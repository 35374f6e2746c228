using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace SelbeLix.WAP.Common.PowerShell
{
    /// <summary>
    /// Turns .NET values into PowerShell literal text for script parameters: null as $null, bools
    /// as $true/$false, numbers as they are, string lists as @(...). Text the sanitizer accepts is
    /// single-quoted; other text is double-quoted with backtick escapes and marked unsafe, or
    /// (GetStringValue) flagged to save to file, i.e. passed as a variable, not in the text.
    /// </summary>
    public class PowershellValueSerializer
    {
        public string GetStringValue(bool value)
        {
            return value ? "$true" : "$false";
        }

        public string GetNumberValue(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return CommonStrings.NullString;
            }
            return decimal.Parse(value, NumberStyles.Any, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A value that may not stand in script text is flagged to save to file: it comes back only
        /// wrapped in single quotes, for the caller to pass outside the text.
        /// </summary>
        public string GetStringValue(string value, string keyName, out bool isSaveToFile)
        {
            isSaveToFile = false;
            if (string.IsNullOrEmpty(value))
            {
                return CommonStrings.NullString;
            }
            isSaveToFile = !IsSafe(value);
            return CommonStrings.StringQuote + value + CommonStrings.StringQuote;
        }

        public TrySerializeResult TrySerializeType(Type type, string name, object value)
        {
            var result = new TrySerializeResult { IsSuccess = true };
            if (type == typeof(int) || type == typeof(short) || type == typeof(long) ||
                type == typeof(decimal) || type == typeof(float) || type == typeof(double))
            {
                result.Value = Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            else if (type == typeof(bool))
            {
                result.Value = this.GetStringValue((bool)value);
            }
            else if (type == typeof(string) || type == typeof(Guid) || type == typeof(DateTime) ||
                     type == typeof(TimeSpan) || type.IsEnum)
            {
                result.Value = this.GetLiteral(value == null ? null : value.ToString(), result);
            }
            else if (typeof(IEnumerable<string>).IsAssignableFrom(type))
            {
                result.Value = value == null
                    ? CommonStrings.NullString
                    : CommonStrings.ScriptSpecialTokenArrayFormat +
                      string.Join(",", ((IEnumerable<string>)value).Select(s => this.GetLiteral(s, result))) +
                      CommonStrings.ScriptSpecialTokenClosingArrayFormat;
            }
            else
            {
                result.IsSuccess = false;
            }
            return result;
        }

        private string GetLiteral(string value, TrySerializeResult result)
        {
            if (value == null)
            {
                return CommonStrings.NullString;
            }
            if (IsSafe(value))
            {
                return CommonStrings.StringQuote + value + CommonStrings.StringQuote;
            }
            result.IsUnSafe = true;
            var escaped = value.Replace("`", "``").Replace("\"", "`\"").Replace("$", "`$")
                .Replace("\r", "`r").Replace("\n", "`n");
            return CommonStrings.DoubleQuote + escaped + CommonStrings.DoubleQuote;
        }

        private static bool IsSafe(string value)
        {
            return !InputTextSanitizer.HasMaliciousCharacters(value);
        }
    }
}
