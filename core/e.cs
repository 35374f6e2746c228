using System.Globalization;

/// <summary>
/// The code hides some of its strings (include paths, addresses, header names) behind numbers given to e.ry.
/// This class exists only so that the code compiles: it decodes nothing and returns the number itself as
/// text, so every hidden string stays hidden (same treatment as ResourceStringDecoder).
/// </summary>
internal static class e
{
    public static string ry(int id)
    {
        return id.ToString(CultureInfo.InvariantCulture);
    }
}
