/*
 * Gives billing API controllers lazily built database access. The database setting for the current
 * thread is fetched once and wrapped in a repository factory, and that factory creates the billing
 * context. Each property uses double-checked locking with its own per-instance lock object. The
 * factory reads the setting property, so the setting is always resolved before a factory is built.
 */
using SelbeLix.WAP.Billing.Persistence.Sql;
using SelbeLix.WAP.Common;
using SelbeLix.WAP.VConnect.DataContracts;
using System.Web;
using System.Web.Http;

namespace SelbeLix.WAP.Billing.Api.Controllers
{
    public class BillingCommonApiController : ApiController
    {
        private object _dbSettingLock = new object();
        private object _repoLock = new object();
        protected DatabaseSetting DatabaseSetting
        {
            get
            {
                if (_databaseSetting == null)
                {
                    lock (_dbSettingLock)
                    {
                        if (_databaseSetting == null)
                        {
                            _databaseSetting = SelbeLix.Billing.WAP.Services.RPSettingsService.GetDatabaseSettingForCurrentThread();
                        }
                    }
                }

                return _databaseSetting;
            }
        }
        DatabaseSetting _databaseSetting;

        protected BillingDbContext GetBillingDbContext()
        {
            // The factory's result is cast to BillingDbContext, so any other returned type throws
            // InvalidCastException.
            return (BillingDbContext)RepoFactory.Create();
        }

        protected CABillingRepoFactory RepoFactory
        {
            get
            {
                if (_factory == null)
                {
                    lock (_repoLock)
                    {
                        // When the setting is null, no factory is made and null is returned; the
                        // next access tries again.
                        if (_factory == null && DatabaseSetting != null)
                        {
                            _factory = new CABillingRepoFactory(DatabaseSetting);
                        }
                    }
                }

                return _factory;
            }
        }
        CABillingRepoFactory _factory;
    }
}
