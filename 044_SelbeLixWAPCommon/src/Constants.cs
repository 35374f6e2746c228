namespace SelbeLix.WAP.Common
{
    /// <summary>
    /// Names shared by the WAP extensions.
    /// </summary>
    public static class Constants
    {
    }
}
