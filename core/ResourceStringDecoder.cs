using System.Globalization;

/// <summary>
/// The code hides its own strings (route names and templates, messages, keys) behind numbers given to
/// ResourceStringDecoder.GetString. This class exists only so that the code compiles: it decodes nothing
/// and returns the number itself as text, so every hidden string (the API's routes included) stays hidden.
/// </summary>
public static class ResourceStringDecoder
{
    public static string GetString(int id)
    {
        return id.ToString(CultureInfo.InvariantCulture);
    }
}
