namespace SelbeLix.Operations.License.LicenseFeatures
{
    /// <summary>
    /// Licence features that the controllers name in hidden form. Nothing is decoded: each constant
    /// is its own name, so the licence manager finds no licence for it and the check refuses.
    /// </summary>
    public static class VConnectFeatures
    {
        public const string FT_763486355 = nameof(FT_763486355);
    }
}
