namespace SelbeLix.WAP.Common.PowerShell
{
    /// <summary>
    /// Marks a data class whose public properties a script parameter passes to PowerShell as a
    /// serialized object (see Script.GetScriptParams).
    /// </summary>
    public interface IPowershellSerializable
    {
    }
}
