namespace SelbeLix.Operations.Common
{
    /// <summary>
    /// The operations library's name for a list of parameter values (an operation's
    /// TemplateParams); it joins the WAP common ParameterValues.
    /// </summary>
    public class ParamValues : SelbeLix.WAP.Common.ParameterValues
    {
    }
}
