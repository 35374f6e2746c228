using System;
using System.Collections.Generic;
using System.Linq;

namespace SelbeLix.WAP.Common.PowerShell
{
    // The InputTextSanitizer class is named such because it is performs preventative-cleansiing of user text inputs before 
    // the text can be inserted into the running context of an operating system process, or operating system command.

    public class InputTextSanitizer
    {
        public static char[] InvalidChars = { ';', '`', '\r', '\n', '\'', '‘', '’', '‚', '‛' };
        public static char[] InvalidGuiRunOnceChars = { ';', '`', '\r', '\n', '\'', '‘', '’', '‚', '‛' };
        public static char[] SanitizeRemoveChars = { ';', '`', '\r', '\n', '\'', '‘', '’', '‚', '‛' };

        public static string GetSanitizedText(string text)
        {
            var sanitizedText = text;

            foreach (var c in SanitizeRemoveChars)
            {
                sanitizedText = sanitizedText.Replace(c.ToString(), "");
            }

            return sanitizedText;
        }

        public static bool HasMaliciousCharacters(string text)
        {
            return HasMaliciousCharacters(text, InvalidChars);
        }

        public static bool HasMaliciousCharacters(string text, char[] invalidChars)
        {
            if (String.IsNullOrEmpty(text))
            {
                return false;
            }
            foreach (var character in invalidChars)
            {
                if (text.Contains(character))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// This function checks user input for malicious characters. It does this by checking the powershell parameters
        /// from the given operation; except in the event that the powershell parameter is a powershell array.
        /// IE: Strings that contain commas, as a single value; due to having commas in the expression. 
        /// 
        /// There is special handling made for values that are powershell arrays; in that this function splits the values at commas
        /// and then checks all items in all powershell array traces.
        /// </summary>
        /// <param name="scriptletParams"></param>
        /// <param name="paramsToSplitValidation"></param>
        public static void CheckForMaliciousCharacters (Dictionary<string, string> scriptletParams, ICollection<string> paramsToSplitValidation = null)
        {
            foreach ( var pair in scriptletParams )
            {
                if (paramsToSplitValidation != null && paramsToSplitValidation.Contains(pair.Key))
                {
                    string expresionValue = pair.Value;

                    if (expresionValue != null && expresionValue.StartsWith( "@(" ))
                    {
                        expresionValue = pair.Value.Remove( 0, 2 ); // Strip Leading Expression Denotation "@("
                        expresionValue = expresionValue.EndsWith( ")" ) ? expresionValue.Remove( expresionValue.Length - 1, 1) : expresionValue; // Strip Trailing Expression Denotation ")"
                    }
                    string[] strValues = expresionValue.Split( new char[] { ',' } , StringSplitOptions.RemoveEmptyEntries );
                    foreach ( var s in strValues )
                    {
                        Validate( TrimFirstAndLastQuotes( s ), pair.Key );
                    }
                }
                else
                {
                    var valueToCheck = TrimFirstAndLastQuotes(pair.Value);
                    var keyToCheck = pair.Key;
                    Validate(valueToCheck, keyToCheck);
                }
            }
        }

        public static void Validate(string valueToCheck, string keyToCheck)
        {
            bool hasErrors = false;
            switch (keyToCheck)
            {
                case "GuiRunOnce":
                    hasErrors = InputTextSanitizer.HasMaliciousCharacters(valueToCheck, InputTextSanitizer.InvalidGuiRunOnceChars);
                    break;
                default:
                    hasErrors = InputTextSanitizer.HasMaliciousCharacters(valueToCheck);
                    break;
            }

            if (!String.IsNullOrEmpty(valueToCheck))
            {
                // Check to see if there is odd number of ".
                int count = valueToCheck.Count(s => s == '"');
                if (count > 0)
                {
                    if (count % 2 != 0)
                    {
                        hasErrors = true;
                    }
                }
                // Check to see if there is odd number of '.
                count = valueToCheck.Count(s => s == '\'');
                if (count > 0)
                {
                    if (count % 2 != 0)
                    {
                        hasErrors = true;
                    }
                }
            }

            if (hasErrors)
            {
                var title = String.Format("Powershell: Found invalid character in a parameter while executing the operation. Field: {0}", keyToCheck);
                var message = String.Format("{0}\nField Value: {1}\nScriptlet File: {2}", title, valueToCheck, "TODO" );
                throw new SelbeLixOpError(title, message );
            }
        }

        public static string TrimFirstAndLastQuotes(string text)
        {
            if (text == null)
            {
                return text;
            }
            if (text.StartsWith("'") && text.EndsWith("'"))
            {
                return InputTextSanitizer.TrimFirstAndLast(text, '\'');
            }
            if (text.StartsWith("\"") && text.EndsWith("\""))
            {
                return InputTextSanitizer.TrimFirstAndLast(text, '"');
            }

            return text;
        }

        public static string TrimFirstAndLast(string text, char check)
        {
            if (!String.IsNullOrEmpty(text))
            {
                if (text.Length >= 2)
                {
                    if (text[0] == check && text[text.Length - 1] == check)
                    {
                        text = text.Substring(1, text.Length - 2);
                    }
                }
            }
            return text;
        }
    }
}
