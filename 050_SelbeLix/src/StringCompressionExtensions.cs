using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace SelbeLix.WAP.VConnect.Public.Contracts.Extensions
{
    /// <summary>
    /// The compressed form of a header value: UTF-8 text, GZip-compressed, as base64. The tenant extension
    /// compresses the user's roles this way and SelbeLixApi decompresses them.
    /// </summary>
    public static class StringCompressionExtensions
    {
        public static string CompressToBase64String(this string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            using (var output = new MemoryStream())
            {
                using (var gzip = new GZipStream(output, CompressionMode.Compress))
                {
                    gzip.Write(bytes, 0, bytes.Length);
                }
                return Convert.ToBase64String(output.ToArray());
            }
        }

        public static string DecompressBase64(this string compressed)
        {
            using (var input = new GZipStream(new MemoryStream(Convert.FromBase64String(compressed)), CompressionMode.Decompress))
            using (var reader = new StreamReader(input, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
