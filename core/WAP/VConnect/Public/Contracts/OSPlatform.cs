namespace SelbeLix.WAP.VConnect.Public.Contracts
{
    /// <summary>
    /// OS Plaform type
    /// </summary>
    public enum OSPlatform
    {
        /// <summary>
        /// Microsoft Windows OS
        /// </summary>
        Windows = 0,

        /// <summary>
        /// Linux based OS
        /// </summary>
        Linux = 1,

        /// <summary>
        /// Neither windows or linux
        /// </summary>
        NotApplicable = 2,
    }
}
