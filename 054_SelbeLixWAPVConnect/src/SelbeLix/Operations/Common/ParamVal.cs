namespace SelbeLix.Operations.Common
{
    // The vConnect data contracts name the WAP common parameter value in the operations namespace;
    // it joins SelbeLix.WAP.Common.ParamVal (as SelbeLix.Infra.Common.ParamVal does).
    public class ParamVal : SelbeLix.WAP.Common.ParamVal
    {
    }
}
