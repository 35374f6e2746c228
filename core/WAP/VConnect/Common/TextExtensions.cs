namespace SelbeLix.WAP.VConnect.Common
{
    /// <summary>
    /// Message texts written as "default text".T("key"): this source carries no translations for
    /// the keys, so the default text is the message.
    /// </summary>
    public static class TextExtensions
    {
        public static string T(this string text, string key)
        {
            return text;
        }
    }
}
