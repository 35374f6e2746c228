using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace SelbeLix.WAP.Common.PowerShell
{
    /// <summary>
    /// Carries an IPowershellSerializable object into a script as text: Serialize gives JSON with
    /// its type names, with quotes doubled so it can stand inside a single-quoted PowerShell string;
    /// the script calls Deserialize on it to get the object back.
    /// </summary>
    public class PowershellSerializer
    {
        private static readonly JsonSerializerSettings Settings =
            new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Objects };

        public string Serialize(IPowershellSerializable value)
        {
            var json = JsonConvert.SerializeObject(value, Settings);
            return Regex.Replace(json, "['\u2018\u2019\u201A\u201B]", m => m.Value + m.Value);
        }

        public static object Deserialize(string text)
        {
            return JsonConvert.DeserializeObject(text, Settings);
        }
    }
}
