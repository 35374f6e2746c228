/*
 * Reads only the "parameters" section of a template from a URL, file or JSON text and turns those
 * declarations into an ArmParameters set of defaults. Json.NET skips other JSON members by
 * default, so GetJson and SaveJson write back parameters alone.
 */
using Newtonsoft.Json;
using System.IO;
using System.Net;

namespace SelbeLix.WAP.VConnect.Platforms.Azure
{
    public class ArmTemplate
    {
        #region extensions

        public TemplateParameterDeclerations parameters { get; set; }

        /// <summary>
        /// Starting with an empty dictionary lets GetDefaultParameters run on a template built in
        /// code or read from JSON lacking "parameters".
        /// </summary>
        public ArmTemplate()
        {
            this.parameters = new TemplateParameterDeclerations();
        }

        /// <summary>
        /// Each declared name becomes one entry holding its defaultValue string; a declaration
        /// without a default yields an entry whose value is null.
        /// </summary>
        public ArmParameters GetDefaultParameters()
        {
            ArmParameters parameters = new ArmParameters();

            foreach (var item in this.parameters)
            {
                parameters.AddOrReplace(item.Key, item.Value.defaultValue);
            }
            return parameters;
        }

        public static ArmTemplate LoadFromUrl(string url)
        {
            using (WebClient client = new WebClient())
            {
                return LoadFromJson(client.DownloadString(url));
            }
        }

        public static ArmTemplate LoadFromFile(string filePath)
        {
            return LoadFromJson(File.ReadAllText(filePath));
        }

        public static ArmTemplate LoadFromJson(string json)
        {
            return JsonConvert.DeserializeObject<ArmTemplate>(json);
        }

        public string GetJson()
        {
            return (JsonConvert.SerializeObject(this));
        }

        public void SaveJson(string targetFileName)
        {
            File.WriteAllText(targetFileName, GetJson());
        }

        #endregion
    }
}
