using SelbeLix.WAP.Common;

namespace SelbeLix.WAP.VConnect.DataContracts.ResourceTemplates
{
    /// <summary>
    /// Names in a resource template built from a VM deployment request: the template id parameter,
    /// the parameter types it uses and the type of a VM resource.
    /// </summary>
    public static class TemplatesConstants
    {
        public const string VMTemplateId = "VMTemplateId";
        public const string Int = Parameter.NumberType;
        public const string Secure = Parameter.SecureStringType;
        public const string WVR = "WVR";
    }
}
