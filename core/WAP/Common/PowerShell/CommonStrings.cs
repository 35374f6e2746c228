namespace SelbeLix.WAP.Common.PowerShell
{
    /// <summary>
    /// Fixed texts the script layer builds PowerShell source and WinRM connections with.
    /// </summary>
    public static class CommonStrings
    {
        public const string NewLine = "\n";
        public const string EscapedNewLine = "`n";
        public const string NullString = "$null";
        public const string StringQuote = "'";
        public const string DoubleQuote = "\"";
        public const string DoubleUnderscore = "__";
        public const string TripleUnderscore = "___";

        // Template tokens are regex patterns: @(Name) takes a parameter, @(!Name) a value that
        // needed escaping, and a line @(Asset:Name) takes the lines of a script asset.
        public const string ScriptTokenFormat = @"@\({0}\)";
        public const string ScriptSpecialTokenFormat = "!{0}";
        public const string VariableFormat = "${0}";
        public const string ScriptSpecialTokenArrayFormat = "@(";
        public const string ScriptSpecialTokenClosingArrayFormat = ")";
        public const string AssetPrefix = "@(Asset:";
        public const string AssetSuffix = ")";

        public const string DefaultWinRmAppName = "/wsman";
        public const string PowershellV1ShellUri = "http://schemas.microsoft.com/powershell/Microsoft.PowerShell";
        public const string PowershellV132BitShellUri = "http://schemas.microsoft.com/powershell/Microsoft.PowerShell32";
    }
}
