namespace SelbeLix.WAP.Common.PowerShell
{
    /// <summary>
    /// App-setting keys the script layer reads.
    /// </summary>
    public static class Constants
    {
        public const string ConfigKey_IsNotThrowOnPowerShellErrors = "IsNotThrowOnPowerShellErrors";
    }
}
