/*
 * Factory that hands out BillingDbContext instances for one stored DatabaseSetting under several
 * repository interfaces. The public Create and the three explicit interface Create methods all
 * return a new context from CreateInternal. Because none is kept, callers own and dispose each
 * context they receive. Initialize opens a short-lived context, runs its initialization and
 * reports the resulting message.
 */
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Common;
using SelbeLix.Payment.Persistence.Sql;
using SelbeLix.Infra.Operations.Persistence.Sql;
using SelbeLix.Csp.Persistence.Sql;
using SelbeLix.WAP.Billing.Persistence.Sql.Logic;

namespace SelbeLix.WAP.Billing.Persistence.Sql
{
    public class CABillingRepoFactory : ISelbeLixBillingRepositoryFactory, IOperationsDBContextFactory, IPaymentRepositoryFactory, ICspRepositoryFactory
    {
        public CABillingRepoFactory(DatabaseSetting dbSetting)
        {
            this._dbSetting = dbSetting;
        }
        public ISelbeLixBillingRepository Create()
        {
            return CreateInternal();
        }

        /// <summary>
        /// msg receives the context's InitializationErrorMessage after the attempt, and the context
        /// is disposed before returning. By default seeding is on and auto-migration is off.
        /// </summary>
        public bool Initialize(out string msg, bool isAutoMigrate = false, bool isSeedData = true)
        {
            using (BillingDbContext context = new BillingDbContext(this._dbSetting))
            {
                var result = context.Initialize(isAutoMigrate, isSeedData);
                msg = context.InitializationErrorMessage;
                return result;
            }
        }

        public string GetDbKey()
        {
            return GetDbSettingsKey(this._dbSetting);
        }

        public static string GetDbSettingsKey(DatabaseSetting dbSetting)
        {
            return dbSetting.GetDbKey();
        }

        /// <summary>
        /// Explicit implementations let one class satisfy each factory interface's Create despite
        /// their different return types.
        /// </summary>
        IOperationsDBContext IOperationsDBContextFactory.Create()
        {
            return CreateInternal();
        }

        IPaymentRepository IPaymentRepositoryFactory.Create()
        {
            return CreateInternal();
        }

        ICspRepository ICspRepositoryFactory.Create()
        {
            return CreateInternal();
        }

        private BillingDbContext CreateInternal()
        {
            return new BillingDbContext(_dbSetting);
        }

        private readonly DatabaseSetting _dbSetting;
    }
}
