using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace SelbeLix.WAP.VConnect.Public.Contracts.Extensions
{
    public static class StringCompressionExtensions
    {
        /// <summary>
        /// GZip-compresses the UTF-8 bytes of the text and returns them as base64 (used for header values).
        /// </summary>
        public static string CompressToBase64String(this string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            using (var output = new MemoryStream())
            {
                using (var gzip = new GZipStream(output, CompressionMode.Compress))
                {
                    gzip.Write(bytes, 0, bytes.Length);
                }
                return Convert.ToBase64String(output.ToArray());
            }
        }
    }
}
