// Stands in for the extension-provider contracts of the Trisul (Lanvitor) workflow library
// (Trisul.Workflows.Contracts.Providers) and its token helper (Trisul.Workflows.Contracts.Utils).
using System.Collections.Generic;
using System.Linq;
using Trisul.Workflows.Contracts.Models.Connections;
using Trisul.Workflows.Contracts.Models.RequestManagement;

namespace Trisul.Workflows.Contracts.Providers
{
    /// <summary>An object registered with the request-management context and handed to workflow activities.</summary>
    public interface IExtensionProvider { }

    public interface ILogProvider
    {
        void LogErrorX(string message, string memberName = "", string fileName = "", int lineNumber = 0, params object[] args);
        void LogError(string message, params object[] args);
        void LogInfo(string message, params object[] args);
        void LogWarning(string message, params object[] args);
    }

    public interface IConnectionsProvider
    {
        /// <summary>The stored connection of that name and type; null when none.</summary>
        Connection GetConnection(string name, ConnectionType type);
    }

    public interface IRoutingService
    {
        /// <summary>The participants of an approval tier; null when the tier does not exist.</summary>
        ApprovalMatrix GetApprovalMatrix(string tierName);
    }
}

namespace Trisul.Workflows.Contracts.Utils
{
    public static class SerializationUtil
    {
        /// <summary>The object as JSON, gzip-compressed, as Base64.</summary>
        public static string JsonSerializeAndCompressToBase64(object value)
        {
            var json = System.Text.Encoding.UTF8.GetBytes(Newtonsoft.Json.JsonConvert.SerializeObject(value));
            using (var output = new System.IO.MemoryStream())
            {
                using (var gzip = new System.IO.Compression.GZipStream(output, System.IO.Compression.CompressionMode.Compress))
                    gzip.Write(json, 0, json.Length);
                return System.Convert.ToBase64String(output.ToArray());
            }
        }
    }

    public static class DataMapper
    {
        /// <summary>The object's public readable properties of simple type as prefix+name -> text (null values as empty).</summary>
        public static Dictionary<string, string> Tokenize(object source, string prefix)
        {
            var tokens = new Dictionary<string, string>();
            if (source == null) return tokens;
            foreach (var p in source.GetType().GetProperties().Where(p => p.CanRead && p.GetIndexParameters().Length == 0))
            {
                var t = System.Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType;
                if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal) || t == typeof(System.DateTime) || t == typeof(System.Guid))
                    tokens[prefix + p.Name] = p.GetValue(source)?.ToString() ?? "";
            }
            return tokens;
        }
    }
}
