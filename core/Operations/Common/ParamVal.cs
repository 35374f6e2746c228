namespace SelbeLix.Operations.Common
{
    // The vConnect data contracts name the WAP common parameter value in the operations namespace;
    // it joins SelbeLix.WAP.Common.ParamVal (as SelbeLix.Infra.Common.ParamVal does).
    public class ParamVal : SelbeLix.WAP.Common.ParamVal
    {
        /// <summary>A secret value (of the SecureString type).</summary>
        [Newtonsoft.Json.JsonIgnore]
        public bool Secure => Type == SelbeLix.WAP.Common.Parameter.SecureStringType;
    }
}
