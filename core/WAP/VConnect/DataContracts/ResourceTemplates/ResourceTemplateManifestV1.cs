/*
 * Models a version-1 template manifest as a data contract holding a name, description, version,
 * parameter definitions, resources and platform data. BuildReferencedParameters walks every
 * resource's property values and tags. For each value written as @(name), it adds a parameter
 * definition unless one with that name already exists. GetResourceTemplateParameters then turns
 * the definitions into name-to-default-value pairs.
 */
using SelbeLix.Operations.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Web;
using System.Xml.Serialization;

namespace SelbeLix.WAP.VConnect.DataContracts.ResourceTemplates
{
    [DataContract(Name = "ResourceTemplate")]
    public class ResourceTemplateManifestV1
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Description { get; set; }

        [DataMember]
        public string Version { get; set; }

        [DataMember]
        public ResourceTemplateParameters Parameters { get; set; }

        [DataMember]
        public List<ResourceDef> Resources { get; set; }

        [DataMember]
        public ResourceTemplatePlatformData ResourceTemplateData { get; set; }

        public ResourceTemplateManifestV1()
        {
            Resources = new List<ResourceDef>();
            Parameters = new ResourceTemplateParameters();
            // Version defaults to the executing assembly's version.
            Version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        /// <summary>
        /// Call this after Resources are filled. An existing parameter keeps its definition, and
        /// for a new one the first reference found decides its Type; tag references always give
        /// "String".
        /// </summary>
        public void BuildReferencedParameters()
        {
            foreach (var resource in Resources)
            {
                foreach (var p in resource.Properties.Values)
                {
                    var propValues = p.GetPropertyValues();

                    foreach (var pp in propValues)
                    {
                        AddReferedParameters(pp.Value, pp.Type);
                    }
                }

                foreach (var tag in resource.Tags)
                {
                    AddReferedParameters(tag.Value, "String");
                }
            }
        }

        /// <summary>
        /// Copies each parameter's DefaultValue under its name, including null defaults.
        /// </summary>
        public JsonParameters GetResourceTemplateParameters()
        {
            var ret = new JsonParameters();
            foreach (var p in Parameters)
            {
                ret.Add(p.Key, p.Value.DefaultValue);
            }
            return ret;
        }

        /// <summary>
        /// Adds a definition with only Type set, leaving DefaultValue, AllowedValues and Metadata
        /// null.
        /// </summary>
        private void AddReferedParameters(string value, string type)
        {
            var paramName = GetReferedParamNameIfNotExists(value);
            if (paramName != null)
            {
                Parameters.Add(paramName, new ResourceTemplateParameterDef()
                {
                    Type = type
                });
            }
        }

        /// <summary>
        /// For "@(vmSize)", the prefix check passes; removing two characters gives "vmSize)", and
        /// dropping the last gives "vmSize". That name is returned unless a parameter with it
        /// exists, ignoring case. Null, empty, unprefixed input and exactly "@(" all give null.
        /// </summary>
        private string GetReferedParamNameIfNotExists(string pv)
        {
            if (string.IsNullOrEmpty(pv) || !pv.StartsWith("@("))
            {
                return null;
            }

            pv = pv.Remove(0, 2);

            if (pv.Length == 0)
            {
                return null;
            }

            pv = pv.Remove(pv.Length - 1, 1);

            if (Parameters.Any(p => p.Key.Equals(pv, StringComparison.InvariantCultureIgnoreCase)))
            {
                return null;
            }
            return pv;
        }
    }
}
