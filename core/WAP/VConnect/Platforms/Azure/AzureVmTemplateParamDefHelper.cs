using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SelbeLix.WAP.Common;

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

        /// <summary>
        /// The template's parameters as a ParametersList: one configurable parameter per ARM
        /// parameter, typed by its ARM type, with its default value as text.
        /// </summary>
        public static ParametersList GetParametersList(Template template)
        {
            var result = new ParametersList();
            foreach (var p in template.Parameters)
            {
                var defaultValue = p.Value.DefaultValue;
                result.Add(new Parameter
                {
                    Name = p.Key,
                    Label = p.Key,
                    Type = GetParameterType(p.Value.Type),
                    DefaultValue = defaultValue == null ? null : defaultValue as string ?? JsonConvert.SerializeObject(defaultValue)
                });
            }
            return result;
        }

        /// <summary>
        /// The parameter definition of an ARM template given as JSON: one section holding the template's
        /// parameters. Reading it checks that the JSON is an ARM template.
        /// </summary>
        public static ParamDef GetArmTemplateParamDefFromJson(string templateJson)
        {
            var category = new Category { CategoryName = "Parameters" };
            category.Parameters.AddRange(GetParametersList(Template.LoadFromJson(templateJson)));
            var section = new Section { Title = "ARM Template" };
            section.Categories.Add(category);
            var paramDef = new ParamDef("ARM Template");
            paramDef.Sections.Add(section);
            return paramDef;
        }

        /// <summary>
        /// The form of an ARM template definition of the given resource type: the template JSON the
        /// ARM deployment operations take as ArmTemplateJson.
        /// </summary>
        public ParamDef GetArmTemplateParamDef(string resourceType)
        {
            var paramDef = new ParamDef(resourceType, "ARM Template Configuration", null);
            var section = new Section { Title = "ARM Template" };
            section.Categories.Add(new Category
            {
                CategoryName = "Template",
                Parameters =
                {
                    new Parameter(true, null, null, null) { Name = "ArmTemplateJson", Label = "ARM Template", Description = resourceType, Type = Parameter.MultiLineString }
                }
            });
            paramDef.Sections.Add(section);
            return paramDef;
        }

        /// <summary>
        /// Azure virtual networks are ARM deployments of the virtual network resource type.
        /// </summary>
        public ParamDef GetAzureNetworkTemplateParamDef()
        {
            return GetArmTemplateParamDef("Microsoft.Network/virtualNetworks");
        }

        private static string GetParameterType(ParameterTypes type)
        {
            switch (type)
            {
                case ParameterTypes.Securestring:
                    return Parameter.SecureStringType;
                case ParameterTypes.Int:
                    return Parameter.NumberType;
                case ParameterTypes.Bool:
                    return Parameter.BoolType;
                case ParameterTypes.Object:
                    return Parameter.ArmObjectType;
                case ParameterTypes.SecureObject:
                    return Parameter.ArmSecureObjectType;
                case ParameterTypes.Array:
                    return Parameter.ArmArrayType;
                default:
                    return Parameter.StringType;
            }
        }
    }
}
