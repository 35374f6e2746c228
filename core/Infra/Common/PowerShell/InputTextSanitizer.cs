/*
 * Rejects or strips characters that could change a PowerShell command before parameter values are
 * placed in it. Validate is the central check: it applies a per-key character set, flags odd
 * counts of quote characters, and throws a non-retryable SelbeLixOpError on a hit.
 * CheckForMaliciousCharacters walks a parameter dictionary. It passes each value, or each element
 * of an @(...) array value, to Validate after removing one pair of wrapping quotes.
 * GetSanitizedText removes the listed characters instead of failing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelbeLix.WAP.Common;

namespace SelbeLix.Infra.Common.PowerShell
{
    public class InputTextSanitizer
    {
        /// <summary>
        /// The three public arrays currently hold the same characters, including straight and
        /// typographic single quotes, but each is used separately: InvalidChars by default,
        /// InvalidGuiRunOnceChars for the GuiRunOnce key, and SanitizeRemoveChars by
        /// GetSanitizedText.
        /// </summary>
        public static char[] InvalidChars = { ';', '`', '\r', '\n', '\'', '‘', '’', '‚', '‛' };
        public static char[] InvalidGuiRunOnceChars = { ';', '`', '\r', '\n', '\'', '‘', '’', '‚', '‛' };
        public static char[] SanitizeRemoveChars = { ';', '`', '\r', '\n', '\'', '‘', '’', '‚', '‛' };

        public static string GetSanitizedText(string text)
        {
            var v = text;

            // Each listed character is removed wherever it appears, e.g. "a;b`c" becomes "abc".
            foreach (var c in SanitizeRemoveChars)
                v = v.Replace(c.ToString(), "");

            return v;
                
        }

        public static bool HasMaliciousCharacters(string text)
        {
            var invalidChars = InvalidChars;

            return HasMaliciousCharacters(text, invalidChars);
        }

        public static bool HasMaliciousCharacters(string text, char[] invalidChars)
        {
            // Null or empty text has nothing to flag, so it passes.
            if (string.IsNullOrEmpty(text)) return false;

            foreach (var invalidChar in invalidChars)
            {
                if (text.Contains(invalidChar))
                {
                    return true;
                }
            }

            return false;
        }

        public static void CheckForMaliciousCharacters(
            Dictionary<string, string> scriptletParams,
            ICollection<string> paramsToSplitValidation = null)
        {
            foreach (var paramEntry in scriptletParams)
            {
                // Keys in paramsToSplitValidation hold comma-separated lists. For example
                // "@('a','b')" loses "@(" and the closing ")", splits into 'a' and 'b', and each
                // is unquoted to a and b before Validate.
                if (paramsToSplitValidation != null && paramsToSplitValidation.Contains(paramEntry.Key))
                {
                    var value = paramEntry.Value;
                    if (value != null && value.StartsWith("@("))
                    {
                        value = paramEntry.Value.Remove(0, 2);
                        // The closing parenthesis is removed only when present; any other last
                        // character stays in the value and is validated.
                        if (value.EndsWith(")"))
                            value = value.Remove(value.Length - 1, 1);
                    }
                    // A null value for a split key is skipped. In the other branch a null value
                    // still reaches Validate and passes, because HasMaliciousCharacters returns
                    // false for null.
                    if (value == null) continue;
                    var values = value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (var val in values)
                    {
                        Validate(TrimFirstAndLastQuotes(val), paramEntry.Key);
                    }
                }
                else
                {
                    var valueToCheck = TrimFirstAndLastQuotes(paramEntry.Value);
                    var keyToCheck = paramEntry.Key;

                    Validate(valueToCheck, keyToCheck);
                }
            }
        }

        public static void Validate(string valueToCheck, string keyToCheck)
        {
            bool hasMaliciousChars = false;
            switch (keyToCheck)
            {
                case "GuiRunOnce":
                    hasMaliciousChars = HasMaliciousCharacters(valueToCheck, InvalidGuiRunOnceChars);
                    break;
                default:
                    hasMaliciousChars = HasMaliciousCharacters(valueToCheck);
                    break;
            }

            // An odd number of double quotes, e.g. 3, is flagged even when no listed character is
            // present; 0 or 2 pass.
            if (!String.IsNullOrEmpty(valueToCheck))
            {
                int count = valueToCheck.Count(s => s == '\"');
                if (count > 0 && count % 2 != 0)
                {
                    hasMaliciousChars = true;
                }

                count = valueToCheck.Count(s => s == '\'');
                if (count > 0 && count % 2 != 0)
                {
                    hasMaliciousChars = true;
                }
            }

            // The message names only the field; the error detail also carries the value.
            if (hasMaliciousChars)
            {
                var message = string.Format("Powershell: Found invalid character in a parameter while executing the operation. Field: {0}", keyToCheck);
                var error = string.Format("{0}\nField Value: {1}\nScriptlet File: {2}", message, valueToCheck, "TODO");



                throw new SelbeLixOpError(message, error) { IsRetryable = false };
            }            
        }

        public static string TrimFirstAndLastQuotes(string text)
        {
            // Only one matching outer pair is removed, so "''x''" becomes "'x'". Mismatched ends
            // such as 'x" are returned unchanged.
            if (text == null)
            {
                return null;
            }
            else
            if (text.StartsWith("'") && text.EndsWith("'"))
            {
                return TrimFirstAndLast(text, '\'');
            }
            else
            if (text.StartsWith("\"") && text.EndsWith("\""))
            {
                return TrimFirstAndLast(text, '"');
            }

            return text;
        }

        public static string TrimFirstAndLast(string text, char check)
        {
            if (!String.IsNullOrEmpty(text))
            {
                // A one-character string like "'" starts and ends with the quote but is left as
                // is, since the length check needs two characters.
                if (text.Length >= 2)
                {
                    if (text[0] == check && text[(text.Length - 1)] == check)
                        text = text.Substring(1, (text.Length - 2));
                }
            }

            return text;
        }
    }
}
