/*
 * Turns a string into a lowercase hexadecimal digest. SHA-1 hashes the string's UTF-8 bytes, and
 * MD5 hashes its bytes in Encoding.Default. Both methods share the same byte-to-hex loop.
 */
using System.Security.Cryptography;
using System.Text;

namespace SelbeLix.WAP.Billing.Common.CommonServices.API
{
    /// <summary>
    /// Has helper methods that may get used when encrypting data.
    /// </summary>
    public class EncryptionHelpers
    {
        public static string ComputeSHA1Hash(string data)
        {
            SHA1 sha = SHA1.Create();
            byte[] encryptedBytes = sha.ComputeHash(Encoding.UTF8.GetBytes(data));

            StringBuilder s = new StringBuilder();
            foreach (byte b in encryptedBytes)
            {
                // "x2" writes each byte as two lowercase hex digits, so a 20-byte SHA-1 digest
                // becomes 40 characters.
                s.Append(b.ToString("x2"));
            }

            return s.ToString();
        }

        public static string ComputeMD5Hash(string data)
        {
            MD5 sha = MD5.Create();
            byte[] encryptedBytes = sha.ComputeHash(Encoding.Default.GetBytes(data));

            StringBuilder s = new StringBuilder();
            foreach (byte b in encryptedBytes)
            {
                // The same formatting turns the 16-byte MD5 digest into 32 characters.
                s.Append(b.ToString("x2"));
            }

            return s.ToString();
        }
    }
}
