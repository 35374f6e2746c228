/*
 * A repository factory contract that adds a Create method returning IVConnectRepository.
 */
using SelbeLix.WAP.VConnect.Public.Contracts;

namespace SelbeLix.WAP.VConnect.DataContracts.IRepository
{
    public interface IVConnectRepositoryFactory : IVConnectOpsProviderRepositoryFactory
    {
        IVConnectRepository Create();
    }
}
