/*
 * Typed shape of parameter declarations, mapping each name to its type, default, allowed values
 * and metadata strings.
 */
using System.Collections.Generic;

namespace SelbeLix.WAP.VConnect.Platforms.Azure
{
    public class TemplateParameterDeclerations : Dictionary<string, ParameterDecleration>
    {
    }

    public class ParameterDecleration
    {
        public string type { get; set; }
        public string defaultValue { get; set; }
        public string[] allowedValues { get; set; }
        public ParameterMetadata metadata { get; set; }
    }

    public class ParameterMetadata : Dictionary<string, string>
    {
        /// <summary>
        /// Uses the indexer, so metadata without a "description" key throws KeyNotFoundException.
        /// </summary>
        public string GetDescription()
        {
            return this["description"];
        }
    }
}
