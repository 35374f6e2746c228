namespace SelbeLix.License
{
    using System;
    using System.Security.Cryptography;
    using System.Text;
    using Newtonsoft.Json;

    /// <summary>
    /// Licence helpers: the machine id an activation is bound to, and the text form of licence
    /// requests.
    /// </summary>
    public static class Lutil
    {
        /// <summary>
        /// Hardware id of this machine: a SHA-256 of the machine name and processor count.
        /// </summary>
        public static string GetHwId()
        {
            using (var sha = SHA256.Create())
            {
                var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName + "|" + Environment.ProcessorCount));
                return BitConverter.ToString(hash, 0, 16).Replace("-", string.Empty);
            }
        }

        /// <summary>
        /// JSON of the input; when encode is set, as Base64 of its UTF-8 bytes.
        /// </summary>
        public static string ConvertToString<T>(T input, bool encode)
        {
            var json = JsonConvert.SerializeObject(input);
            return encode ? Convert.ToBase64String(Encoding.UTF8.GetBytes(json)) : json;
        }
    }
}
