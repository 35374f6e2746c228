/*
 * Turns strings or byte arrays into data protected with the ASP.NET machine key, and back again
 * through MachineKey. Every purpose gets a fixed class-specific prefix, so data protected under
 * one purpose string cannot be unprotected under another. The string methods add UTF-8 encoding
 * and Base64 so the output can be kept or sent as text, while the byte methods skip both steps. A
 * pair only round-trips when the unprotect call gets the same purpose that was passed to protect.
 */
using System;
using System.Text;
using System.Web.Security;

namespace SelbeLix.WAP.Common
{
    /// <summary>
    /// Gives you the ability to encrypt/decrypt a string with a machine specific key
    /// </summary>
    public class DataProtector
    {
        private const string PurposePrefix = "SelbeLix.WAP.Common.DataProtector: ";

        /// <summary>
        /// The output is Base64 text, so it must come back through Unprotect, not UnprotectBytes,
        /// to be read.
        /// </summary>
        public static string Protect( string unprotectedText, string purpose )
        {
            // We passed in a string, get the bytes for the string using UTF8 encoding
            byte[] unprotectedBytes = Encoding.UTF8.GetBytes( unprotectedText );

            //Protect with the machine key for the given purpose
            byte[] protectedBytes = MachineKey.Protect( unprotectedBytes, PurposePrefix + purpose );

            //Base64 encode the text so that it can be saved as text and sent over the wire
            string protectedText = Convert.ToBase64String( protectedBytes );

            return protectedText;
        }

        public static string Unprotect( string protectedText, string purpose )
        {
            //Convert text back to bytes
            byte[] protectedBytes = Convert.FromBase64String( protectedText );

            //Unprotect using the same parameters that were sent in to protect
            byte[] unprotectedBytes = MachineKey.Unprotect( protectedBytes, PurposePrefix + purpose );
            //Convert the resulting unprotected bytes into a string, using UTF8 decoding
            string unprotectedText = Encoding.UTF8.GetString( unprotectedBytes );

            return unprotectedText;
        }

        public static byte[] ProtectBytes( byte[] unprotectedBytes, string purpose )
        {
            //Protect with the machine key for the given purpose
            byte[] protectedBytes = MachineKey.Protect( unprotectedBytes, PurposePrefix + purpose );
            return protectedBytes;
        }

        public static byte[] UnprotectBytes( byte[] protectedBytes, string purpose )
        {
            //Unprotect using the same parameters that were sent in to protect
            byte[] unprotected = MachineKey.Unprotect( protectedBytes, PurposePrefix + purpose );
            return unprotected;
        }

    }
}
