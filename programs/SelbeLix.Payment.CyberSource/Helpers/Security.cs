using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace SelbeLix.Payment.CyberSource.Helpers
{
    /// <summary>
    /// Signs the hosted-form fields: the fields named in signed_field_names, as "name=value" joined
    /// by commas in that order, hashed with HMAC-SHA256 under the secret key, Base64 encoded.
    /// </summary>
    internal static class Security
    {
        internal static string sign(IDictionary<string, string> paramsArray, string secretKey)
        {
            return sign(buildDataToSign(paramsArray), secretKey);
        }

        private static string sign(string data, string secretKey)
        {
            using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(secretKey)))
            {
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(data)));
            }
        }

        private static string buildDataToSign(IDictionary<string, string> paramsArray)
        {
            var signedFieldNames = paramsArray["signed_field_names"].Split(',');
            return String.Join(",", signedFieldNames.Select(name => name + "=" + paramsArray[name]));
        }
    }
}
