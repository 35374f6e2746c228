namespace SelbeLix.Infra.Common
{
    /// <summary>
    /// The infra name of the WAP common script result (fields every script output is mapped into).
    /// </summary>
    public class ScriptResult : SelbeLix.WAP.Common.ScriptResult
    {
    }
}
