using Newtonsoft.Json;

namespace SelbeLix.WAP.VConnect.Platforms.Azure
{
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "8.34.6331.29178")]
    public class ArmDeploymentParameter
    {
        [JsonProperty("value")]
        public object Value { get; set; }

        [JsonProperty("reference")]
        public keyVaultReference Reference { get; set; }

        [JsonProperty("metadata")]
        public object Metadata { get; set; }

        public string ToJson()
        {
            return (JsonConvert.SerializeObject(this));
        }

        public static ArmDeploymentParameter FromJson(string data)
        {
            return JsonConvert.DeserializeObject<ArmDeploymentParameter>(data);
        }
    }
}
