using System.IO;
using System.IO.Compression;
using System.Text;
using Newtonsoft.Json;

namespace SelbeLix.WAP.VConnect.Public.Contracts.Extensions
{
    /// <summary>
    /// An object as JSON text, or as that text in UTF-8, GZip-compressed (the form discovered
    /// resources store in ResourceData).
    /// </summary>
    public static class JsonSerializationExtensions
    {
        public static string JsonSerialize(this object value)
        {
            return JsonConvert.SerializeObject(value);
        }

        public static byte[] JsonSerializeAndCompress(this object value)
        {
            return Encoding.UTF8.GetBytes(value.JsonSerialize()).GZipCompress();
        }

        /// <summary>The bytes GZip-compressed; StringCompressionExtensions compresses through it too.</summary>
        public static byte[] GZipCompress(this byte[] bytes)
        {
            using (var output = new MemoryStream())
            {
                using (var gzip = new GZipStream(output, CompressionMode.Compress))
                {
                    gzip.Write(bytes, 0, bytes.Length);
                }
                return output.ToArray();
            }
        }
    }
}
