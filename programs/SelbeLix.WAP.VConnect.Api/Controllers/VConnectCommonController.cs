/*
 * Base controller that lazily builds shared helpers for each controller instance. Config is read
 * from the current HttpContext on first use. The repository factory is built from Config's
 * DbSetting. The licensed feature set, the RMS context and data contexts are all derived from
 * these two.
 */
using System.Web;
using SelbeLix.WAP.VConnect.Api.DataContext;
using System.Web.Http;
using SelbeLix.WAP.VConnect.Api.Service;
using SelbeLix.WAP.VConnect.ApiClient.DataContracts;
using SelbeLix.WAP.VConnect.Common;
using SelbeLix.WAP.VConnect.DataContracts.IRepository;
using Trisul.Workflows.RequestManagementService;

namespace SelbeLix.WAP.VConnect.Api.Controllers
{
    public abstract class VConnectCommonController : ApiController
    {
        ConfigSetting _config;
        protected ConfigSetting Config
        {
            get
            {
                // A null result is not cached, so the lookup runs again on the next access.
                return _config ?? (_config = SelbeLix.Api.SelbeLixApi.GetCurrentConfigSetting(HttpContext.Current));
            }
        }

        private ProductFeatures _enabledFeatures;
        private readonly object _locker = new object();
        protected virtual ProductFeatures EnabledFeatures
        {
            get
            {
                // Double-checked locking on _locker makes the license lookup run only once per
                // instance, even when it is read concurrently.
                if (_enabledFeatures == null)
                {
                    lock (_locker)
                    {
                        if (_enabledFeatures == null)
                        {
                            _enabledFeatures = new ProductLicenseService(RepositoryFactory, false).GetEnabledFeatures();
                        }
                    }                   
                }

                return _enabledFeatures;
            }
        }

        protected VConnectDataContext GetDataContext()
        {
            // When Config is null, the null-conditional returns a null context instead of
            // throwing.
            return (VConnectDataContext)Config?.GetDataContext();
        }

        private IVConnectRepositoryFactory _repoFactory;
        protected IVConnectRepositoryFactory RepositoryFactory
        {
            get
            {
                return _repoFactory
                    ?? (_repoFactory = new VConnectRepositoryFactory(Config.DbSetting));
            }
        }

        protected RequestManagementServiceContext GetRmsContext()
        {
            // Built from this controller's repository factory, which creates Config first if it is
            // not yet set.
            return WebAppLifecycleEventHandler.GetRmsContext(RepositoryFactory);
        }
    }
}
