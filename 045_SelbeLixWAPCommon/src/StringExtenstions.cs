namespace SelbeLix
{
    /// <summary>
    /// The name several callers use for the string parsing and formatting helpers; forwards to
    /// ParseExtensions and SelbeLixExtensions (plain static calls, so extension calls stay unambiguous).
    /// </summary>
    public static class StringExtenstions
    {
        public static bool TryParseBool(string value, bool defaultValue = false)
        {
            return ParseExtensions.TryParseBool(value, defaultValue);
        }

        public static int TryParseInt(string value, int defaultValue = 0)
        {
            return ParseExtensions.TryParseInt(value, defaultValue);
        }

        public static T TryParseEnum<T>(string value, T defaultValue) where T : struct
        {
            return ParseExtensions.TryParseEnum(value, defaultValue);
        }

        public static string FormatCurrentCulture(string format, params object[] args)
        {
            return WAP.Common.SelbeLixExtensions.FormatCurrentCulture(format, args);
        }
    }
}
