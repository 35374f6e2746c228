namespace SelbeLix.WAP.VConnect.Public.Contracts
{
    /// <summary>
    /// SpfProviderVersion Number
    /// </summary>
    public enum SpfProviderVersionEnum
    {
        /// <summary>
        /// Unknown.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// SPF Provider for SCVMM 2012 version.
        /// </summary>
        Spf2012 = 1,

        /// <summary>
        /// SPF Provider for SCVMM 2016 version.
        /// </summary>
        Spf2016 = 2
    }
}
