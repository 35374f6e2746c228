using System.IO;
using System.IO.Compression;
using System.Text;
using Newtonsoft.Json;

namespace SelbeLix.WAP.VConnect.Public.Contracts.Extensions
{
    /// <summary>
    /// The way back from JsonSerializationExtensions.JsonSerializeAndCompress: GZip-compressed
    /// UTF-8 bytes (a discovered resource's ResourceData) as text, or as the object they hold.
    /// </summary>
    public static class JsonDecompressionExtensions
    {
        public static string Decompress(this byte[] data)
        {
            using (var input = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
            using (var reader = new StreamReader(input, Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        public static T DeserializeJsonCompressed<T>(this byte[] data)
        {
            return JsonConvert.DeserializeObject<T>(data.Decompress());
        }
    }
}
