/*
 * Decodes Base64 text and reads the bytes as UTF-8 text; null input returns null instead of being
 * passed to Convert.
 */
using System;

namespace SelbeLix.AzureStack.Billing.RP.Web.Common
{
    public class Base64Helpers
    {
        public static string Decode(string encodedString)
        {
            if (encodedString is null)
            {
                return null;
            }

            var data = Convert.FromBase64String(encodedString);
            return System.Text.Encoding.UTF8.GetString(data);
        }
    }
}
