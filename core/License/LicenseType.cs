namespace SelbeLix.License
{
    /// <summary>
    /// Kind of a feature licence (named by the usage tracker and the licence checks).
    /// </summary>
    public enum LicenseType
    {
        Trial,
        Internal
    }
}
