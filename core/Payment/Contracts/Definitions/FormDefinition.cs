/*
 * GetEndPointUrl returns the DefaultValue of the field named exactly EndPointUrl and throws if
 * there is none.
 */
using System.Collections.Generic;
using System.Linq;

namespace SelbeLix.Payment.Contracts.Definitions
{
    public class FormDefinition
    {
        public List<FieldDefinition> FieldDefinitions { get; set; }

        public string GetEndPointUrl()
        {
            return FieldDefinitions.First(f => f.Name == "EndPointUrl").DefaultValue;
        }
    }
}
