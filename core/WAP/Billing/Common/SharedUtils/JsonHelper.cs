/*
 * Converts objects to and from JSON text with DataContractJsonSerializer. Serialize builds the
 * serializer from the object's runtime type, so a derived instance is written with its own
 * members. Deserialize builds the serializer from T. Both hand off to the overloads that accept a
 * prebuilt serializer, which lets callers reuse one serializer.
 */
using System.IO;
using System.Linq;
using System.Text;

namespace SelbeLix.WAP.Billing.Common.SharedUtils
{
    public static class JsonHelper
    {
        public static string Serialize<T>(T obj)
        {
            System.Runtime.Serialization.Json.DataContractJsonSerializer serializer = new System.Runtime.Serialization.Json.DataContractJsonSerializer(obj.GetType());
            return SerializeObject<T>(obj, serializer);
        }

        public static string SerializeObject<T>(T obj, System.Runtime.Serialization.Json.DataContractJsonSerializer serializer)
        {
            string json;
            using (MemoryStream ms = new MemoryStream())
            {
                serializer.WriteObject(ms, obj);
                // The serializer writes UTF-8, so the buffered bytes are decoded as UTF-8.
                json = Encoding.UTF8.GetString(ms.ToArray());
            }
            return json;
        }

        public static T Deserialize<T>(string json)
        {
            System.Runtime.Serialization.Json.DataContractJsonSerializer serializer = new System.Runtime.Serialization.Json.DataContractJsonSerializer(typeof(T));
            return DeserializeObject<T>(json, serializer);

        }

        public static T DeserializeObject<T>(string json, System.Runtime.Serialization.Json.DataContractJsonSerializer serializer)
        {
            T instance;
            // Reading works from the string's UTF-16 bytes.
            using (MemoryStream ms = new MemoryStream(Encoding.Unicode.GetBytes(json)))
            {
                instance = (T)serializer.ReadObject(ms);
            }
            return instance;
        }
    }

}
