/*
 * Base for services that keeps a repository factory and admin flag and loads the enabled product
 * features from ProductLicenseService on first use, caching them for the life of the instance.
 */
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using SelbeLix.WAP.VConnect.Public.Contracts;

namespace SelbeLix.WAP.VConnect.Api.Service
{
    public class VConnectAbstractService : AbstractService
    {
        protected readonly IVConnectRepositoryFactory RepositoryFactory;
        private ProductFeatures _enabledFeatures;
        private readonly object _lock = new object();

        protected VConnectAbstractService(IVConnectRepositoryFactory repositoryFactory, bool isAdmin) : base(isAdmin)
        {
            this.RepositoryFactory = repositoryFactory;
        }

        public VConnectAbstractService(IVConnectOpsProviderRepositoryFactory repositoryFactory, bool isAdmin) : base(isAdmin)
        {
            // The explicit cast throws InvalidCastException if the factory does not also implement
            // IVConnectRepositoryFactory.
            this.RepositoryFactory = (IVConnectRepositoryFactory)repositoryFactory;
        }

        protected ProductFeatures EnabledFeatures
        {
            get
            {
                // Double-checked locking: the outer check skips the lock once features are cached,
                // and the inner check stops a second waiting thread from loading them again. A
                // null result is not cached, so the next read loads again.
                if (_enabledFeatures == null)
                {
                    lock (_lock)
                    {
                        if (_enabledFeatures == null)
                        {
                            _enabledFeatures = new ProductLicenseService(RepositoryFactory, IsAdmin).GetEnabledFeatures();
                        }
                    }
                }
                return _enabledFeatures;
            }
        }
    }
}
