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
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text).GZipCompress());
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
