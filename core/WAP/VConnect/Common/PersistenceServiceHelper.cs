using System;
using System.Threading.Tasks;
using SelbeLix.WAP.VConnect.Api;
using SelbeLix.WAP.VConnect.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;

namespace SelbeLix.WAP.VConnect.Common
{
    /// <summary>
    /// Runs a unit of work on one repository of the vConnect database of the request's
    /// configuration (the "default" one of ConfigDataStore.xml outside a request). The work
    /// completes it (its changes are saved) or leaves it unsaved.
    /// </summary>
    public static class PersistenceServiceHelper
    {
        public static RepositoryUnitOfWork RepositoryFactory =>
            new RepositoryUnitOfWork(new VConnectRepositoryFactory((ConfigSettingDataStore.Data.Default ?? ConfigSettingDataStore.GetDefaultConfigSetting()).DbSetting));

        /// <summary>Saves what the unit of work changed.</summary>
        public static void Complete(this IVConnectRepository repository)
        {
            repository.SaveChanges();
        }
    }

    public class RepositoryUnitOfWork
    {
        public RepositoryUnitOfWork(IVConnectRepositoryFactory factory)
        {
            Factory = factory;
        }

        public IVConnectRepositoryFactory Factory { get; }

        public Task<T> Invoke<T>(Func<IVConnectRepository, IVConnectRepositoryFactory, T> work)
        {
            using (var repository = Factory.Create())
            {
                return Task.FromResult(work(repository, Factory));
            }
        }

        public Task Invoke(Action<IVConnectRepository, IVConnectRepositoryFactory> work)
        {
            return Invoke<object>((repository, factory) => { work(repository, factory); return null; });
        }
    }
}
