/*
 * Declares the factory that creates VConnect repositories, inherits ops-provider repository and
 * database context creation, and initialises and validates database settings.
 */
using SelbeLix.WAP.VConnect.Public.Contracts;
using SelbeLix.Operations.Persistence.Sql;

namespace SelbeLix.WAP.VConnect.DataContracts.IRepository
{
    public interface IVConnectRepositoryFactory : IVConnectOpsProviderRepositoryFactory, IOperationsDBContextFactory
    {
        string InitializeDatabase(bool isUpdateDb);
        /// <summary>
        /// Of the two overloads, only this one also hands back the exception message.
        /// </summary>
        bool ValidateDbSetting(out string exceptionMessage);
        bool ValidateDbSetting();
        IVConnectRepository Create();
        string ContextKey { get; }
    }
}
