/*
 * Carries a name, a template id and a list of parameter values as one settable data object.
 */
using SelbeLix.Operations.Common;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace SelbeLix.WAP.VConnect.DataContracts
    .ResourceTemplates
{
    public class VMRoleDefIn
    {
        public string Name { get; set; }
        public int VMTemplateId { get; set; }
        public List<ParamVal> ParamValues { get; set; }

        public VMRoleDefIn()
        {
            // Starting with an empty list lets callers add values straight away without creating
            // the list first.
            ParamValues = new List<ParamVal>();
        }
    }
}
