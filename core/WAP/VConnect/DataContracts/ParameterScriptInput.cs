/*
 * Identifies one named parameter and the parameter values supplied so far. It also holds the
 * parent id, the parent type and the associated resource id that the parameter belongs to.
 */
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;

namespace SelbeLix.WAP.VConnect.DataContracts
{
    public class ParameterScriptInput
    {
        public string ParameterName { get; set; }
        public ParameterValues ParamValues { get; set; }

        public int ParentId { get; set; }
        public ParameterParentType ParentType { get; set; }
        public int AssociatedResourceId { get; set; }
    }
}
