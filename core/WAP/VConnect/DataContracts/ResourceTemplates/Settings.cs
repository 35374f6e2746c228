using System.Collections.Generic;
using System.Linq;
using SelbeLix.Operations.Common;

namespace SelbeLix.WAP.VConnect.DataContracts.ResourceTemplates
{
    /// <summary>
    /// The parameter values of a template resource, stored in its properties under Key (the
    /// camel-cased class name, as JsonKnownTypeConverter reads it back).
    /// </summary>
    public class Settings : IResourceDefProperty
    {
        public const string Key = "settings";

        public List<ParamVal> Values { get; set; }

        /// <summary>
        /// As a parameter of a template's schema, its first value (not stored: it repeats Values).
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public object DefaultValue => Values?.FirstOrDefault()?.Value;

        public Settings()
        {
            Values = new List<ParamVal>();
        }

        public Settings(IEnumerable<SelbeLix.WAP.Common.ParamVal> values)
        {
            Values = values.Select(v => new ParamVal { Name = v.Name, Value = v.Value, Type = v.Type }).ToList();
        }

        public IEnumerable<ParamVal> GetPropertyValues()
        {
            return Values;
        }
    }
}
