using System.Web.Security;
using SelbeLix.WAP.Common.PowerShell;
using System;
using System.Text;

namespace SelbeLix.WAP.Common
{
    public static class DataProtector
    {
        /// <summary>Purpose the automation assets' settings are protected under (AssetsController).</summary>
        public const string MachineKeyDataProtectionPurpose = "<aes-password>";

        /// <summary>Purpose of a tenant's secure parameter values.</summary>
        public const string UserKeyDataProtectionPurpose = "UserKey";

        /// <summary>
        /// Encrypts the given object and returns an encoded protected string
        /// 
        /// Uses the MachineKey.Protect method
        /// </summary>
        /// <param name="unprotectedText"></param>
        /// <param name="purpose"></param>
        /// <returns></returns>
        public static string Protect(this string unprotectedText, string purpose)
        {
            // The same prefix is added on both sides, so Unprotect succeeds only with the exact
            // purpose used here. Base64 lets the protected bytes be stored as text.
            return Convert.ToBase64String(MachineKey.Protect(Encoding.UTF8.GetBytes(unprotectedText), "PelleVio:" + purpose));
        }

        public static string Unprotect(this string protectedText, string purpose)
        {
            // MachineKey.Unprotect throws CryptographicException when the purpose, machine key or
            // data do not match.
            var unprotectedBytes = MachineKey.Unprotect(Convert.FromBase64String(protectedText), "PelleVio:" + purpose);
            return Encoding.UTF8.GetString(unprotectedBytes);
        }

        public static byte[] ProtectBytes(this byte[] unprotectedBytes, string purpose)
        {
            return MachineKey.Protect(unprotectedBytes, "PelleVio:" + purpose);
        }


        public static byte[] UnprotectBytes(this byte[] protectedBytes, string purpose)
        {
            return MachineKey.Unprotect(protectedBytes, "PelleVio:" + purpose);
        }
    }
}
