using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SelbeLix.WAP.VConnect.Platforms.Azure
{
    /// <summary>
    /// The parameters of an ARM template: read from the template, given values typed as the template
    /// declares them, and written as the bare parameters JSON of a deployment ({"name":{"value":...}}).
    /// </summary>
    public class AzureVmTemplateParamDefHelper
    {
        public static Dictionary<string, ArmParameter> GetParameters(Template template)
        {
            return new Dictionary<string, ArmParameter>(template.Parameters);
        }

        public static object GetParamValueFromString(ParameterTypes type, string value)
        {
            switch (type)
            {
                case ParameterTypes.Int:
                    return long.Parse(value, CultureInfo.InvariantCulture);
                case ParameterTypes.Bool:
                    return bool.Parse(value);
                case ParameterTypes.Object:
                case ParameterTypes.SecureObject:
                case ParameterTypes.Array:
                    return JToken.Parse(value);
                default:
                    return value;
            }
        }

        public static string GetArmDeploymentParametersBareJson(Dictionary<string, ArmParameter> parameters)
        {
            return JsonConvert.SerializeObject(parameters.ToDictionary(p => p.Key, p => new ArmDeploymentParameter { Value = p.Value.DefaultValue }));
        }
    }
}
