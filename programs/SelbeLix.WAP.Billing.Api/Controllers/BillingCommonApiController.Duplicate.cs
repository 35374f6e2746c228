/*
 * Gives billing API controllers a lazily resolved database setting for the current thread and a
 * repository factory built from it. Derived controllers open BillingDbContext instances through
 * the factory.
 */
using SelbeLix.WAP.Common;
using System.Web.Http;
using SelbeLix.WAP.Billing.Persistence.Sql;
using SelbeLix.Billing.WAP.Services;
using SelbeLix.WAP.Billing.Common.DataContracts;
using SelbeLix.Billing.AppSettings.Model;
using SelbeLix.Infra.Operations.Common;

namespace SelbeLix.WAP.Billing.Api.Controllers
{
    public class BillingCommonApiController : ApiController
    {
        private object _dbSettingLock = new object();
        private object _repoLock = new object();

        private DatabaseSetting _databaseSetting;
        /// <summary>
        /// Double-checked locking: the outer test skips the lock once the value is set, and the
        /// inner test stops two threads from both resolving it.
        /// </summary>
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
                            _databaseSetting = RPSettingsService.GetDatabaseSettingForCurrentThread();
                        }
                    }
                }

                return _databaseSetting;
            }
        }

        /// <summary>
        /// Casts whatever the factory creates; a context that is not a BillingDbContext throws
        /// InvalidCastException.
        /// </summary>
        protected BillingDbContext GetBillingDbContext()
        {
            return (BillingDbContext)RepoFactory.Create();
        }

        private CABillingRepoFactory _factory;
        protected CABillingRepoFactory RepoFactory
        {
            get
            {
                if (_factory == null)
                {
                    lock (_repoLock)
                    {
                        // When no database setting is found, the factory stays null, the getter
                        // returns null, and creation is tried again on the next read.
                        if (_factory == null && DatabaseSetting != null)
                        {
                            _factory = new CABillingRepoFactory(DatabaseSetting);
                        }
                    }
                }

                return _factory;
            }
        }
    }
}
