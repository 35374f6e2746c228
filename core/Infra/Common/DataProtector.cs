/*
 * Wraps the ASP.NET machine key API so callers can protect and unprotect text or bytes under a
 * named purpose. The public class passes each call unchanged to the internal one. The internal
 * class puts a fixed namespace-derived prefix in front of the purpose before calling MachineKey.
 * Text is encoded as UTF-8 before protection and returned as Base64, so Unprotect expects Base64
 * input and the same purpose string that Protect was given.
 */
using System;
using System.Text;

namespace SelbeLix.Infra.Common
{
    /// <summary>
    /// Provides methods that can be used to protect and unprotect data
    /// with the machine key.
    /// </summary>
    public class DataProtector
    {
        public static string Protect(string unprotectedText, string purpose)
        {
            return InternalDataProtector.Protect(unprotectedText, purpose);
        }

        public static string Unprotect(string protectedText, string purpose)
        {
            return InternalDataProtector.Unprotect(protectedText, purpose);
        }

        public static byte[] ProtectBytes(byte[] unprotectedBytes, string purpose)
        {
            return InternalDataProtector.ProtectBytes(unprotectedBytes, purpose);
        }

        public static byte[] UnprotectBytes(byte[] protectedBytes, string purpose)
        {
            return InternalDataProtector.UnprotectBytes(protectedBytes, purpose);
        }
    }

    internal class InternalDataProtector
    {
        /// <summary>
        /// The prefix evaluates to "SelbeLix.Infra.Common.DataProtector: ". MachineKey.Unprotect
        /// only succeeds with the exact purposes used to protect, so changing this prefix makes
        /// earlier protected data unreadable.
        /// </summary>
        private const string PurposePrefix =
            nameof(SelbeLix) + "." +
            nameof(Infra) + "." +
            nameof(Common) + "." +
            nameof(DataProtector) + ": ";

        public static string Protect(string unprotectedText, string purpose)
        {
            var unprotected = Encoding.UTF8.GetBytes(unprotectedText);
            var protectedBytes = System.Web.Security.MachineKey.Protect(unprotected, new[] { PurposePrefix + purpose });
            return Convert.ToBase64String(protectedBytes);
        }

        public static string Unprotect(string protectedText, string purpose)
        {
            // FromBase64String throws FormatException for text that is not Base64, before
            // MachineKey is called.
            var protectedBytes = Convert.FromBase64String(protectedText);
            var unprotected = System.Web.Security.MachineKey.Unprotect(protectedBytes, new[] { PurposePrefix + purpose });
            return Encoding.UTF8.GetString(unprotected);
        }

        public static byte[] ProtectBytes(byte[] unprotectedBytes, string purpose)
        {
            return System.Web.Security.MachineKey.Protect(unprotectedBytes, new[] { PurposePrefix + purpose });
        }

        public static byte[] UnprotectBytes(byte[] protectedBytes, string purpose)
        {
            return System.Web.Security.MachineKey.Unprotect(protectedBytes, new[] { PurposePrefix + purpose });
        }
    }
}
