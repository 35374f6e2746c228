using System.Globalization;

/// <summary>
/// The code hides some of its own strings (resource types, among others) behind numbers given to
/// ResourceLoader.LoadString. This class exists only so that the code compiles: it decodes nothing
/// and returns the number itself as text, so every hidden string stays hidden.
/// </summary>
public static class ResourceLoader
{
    public static string LoadString(int id)
    {
        return id.ToString(CultureInfo.InvariantCulture);
    }
}
