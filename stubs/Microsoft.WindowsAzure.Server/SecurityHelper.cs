// Stand-in for the Windows Azure Pack security helper (Microsoft.WindowsAzure.Server.Common.SecurityHelper):
// passphrase encryption of settings and salted hashes of API secrets.
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Microsoft.WindowsAzure.Server.Common
{
    public static class SecurityHelper
    {
        const int SaltSize = 16;

        /// <summary>AES-256 with a key derived from the passphrase; the output is base64 of salt, IV and cipher text.</summary>
        public static string SymmetricEncrypt(string plainText, string passphrase)
        {
            var salt = RandomBytes(SaltSize);
            using (var aes = Aes.Create())
            using (var kdf = new Rfc2898DeriveBytes(passphrase, salt, 10000))
            {
                aes.Key = kdf.GetBytes(32);
                aes.GenerateIV();
                using (var ms = new MemoryStream())
                {
                    ms.Write(salt, 0, salt.Length);
                    ms.Write(aes.IV, 0, aes.IV.Length);
                    using (var cs = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        var data = Encoding.UTF8.GetBytes(plainText ?? string.Empty);
                        cs.Write(data, 0, data.Length);
                    }
                    return Convert.ToBase64String(ms.ToArray());
                }
            }
        }

        public static string SymmetricDecrypt(string cipherText, string passphrase)
        {
            var all = Convert.FromBase64String(cipherText);
            using (var aes = Aes.Create())
            using (var kdf = new Rfc2898DeriveBytes(passphrase, all.Take(SaltSize).ToArray(), 10000))
            {
                aes.Key = kdf.GetBytes(32);
                aes.IV = all.Skip(SaltSize).Take(16).ToArray();
                using (var ms = new MemoryStream(all, SaltSize + 16, all.Length - SaltSize - 16))
                using (var cs = new CryptoStream(ms, aes.CreateDecryptor(), CryptoStreamMode.Read))
                using (var reader = new StreamReader(cs, Encoding.UTF8))
                    return reader.ReadToEnd();
            }
        }

        /// <summary>At least 8 characters with at least one that is not a letter or digit.</summary>
        public static bool VerifyPassphraseComplexity(string passphrase)
        {
            return passphrase != null && passphrase.Length >= 8 && passphrase.Any(c => !char.IsLetterOrDigit(c));
        }

        /// <summary>Salted SHA-256: base64 of the salt followed by the hash.</summary>
        public static string ComputeHash(string plainText, int saltSize)
        {
            return Convert.ToBase64String(Hash(RandomBytes(Math.Max(saltSize, 1)), plainText));
        }

        public static bool ValidateHash(string plainText, string hashValue)
        {
            if (plainText == null || string.IsNullOrEmpty(hashValue)) return false;
            byte[] stored;
            try { stored = Convert.FromBase64String(hashValue); } catch (FormatException) { return false; }
            if (stored.Length <= 32) return false;
            var salt = stored.Take(stored.Length - 32).ToArray();
            return Hash(salt, plainText).SequenceEqual(stored);
        }

        static byte[] Hash(byte[] salt, string plainText)
        {
            using (var sha = SHA256.Create())
                return salt.Concat(sha.ComputeHash(salt.Concat(Encoding.UTF8.GetBytes(plainText)).ToArray())).ToArray();
        }

        static byte[] RandomBytes(int n)
        {
            var b = new byte[n];
            using (var rng = RandomNumberGenerator.Create()) rng.GetBytes(b);
            return b;
        }
    }
}
