using System.Collections.Generic;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.Public.Contracts;

namespace SelbeLix.WAP.VConnect.ApiClient.DataContracts
{
    /// <summary>
    /// A parameter specification to add or update, with its definition and submitted values.
    /// </summary>
    public class ParamSpecIn : ParamSpecInfo
    {
        public SpecScopeType Scope { get; set; }

        public string ScopeId { get; set; }

        public string VMTemplateHint { get; set; }

        public ParamDef ParamDef { get; set; }

        public List<ParameterIn> ParametersIn { get; set; }

        public bool IsCreateFromTemplate { get; set; }

        public bool IsUpdateParamDefOnly { get; set; }
    }
}
