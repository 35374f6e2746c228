namespace SelbeLix.WAP.VConnect.Public.Contracts
{
    /// <summary>
    /// IVConnectOpsProviderRepositoryFactory.
    /// </summary>
    public interface IVConnectOpsProviderRepositoryFactory
    {
        /// <summary>
        /// Creates VConnectOpsProviderRepository.
        /// </summary>
        /// <returns>Returns VConnectOpsProviderRepository.</returns>
        IVConnectOpsProviderRepository Create();
    }
}
