/*
 * Keeps the billing database context for queries; the constructor casts the given repository to
 * BillingDbContext, so any other implementation throws InvalidCastException.
 */
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.Extensions;
using System.Linq.Dynamic.Core;

namespace SelbeLix.WAP.Billing.Persistence.Sql.Repositories
{
    public class VacRepository
    {
        #region Members

        private readonly BillingDbContext db;
        #endregion

        public VacRepository(ISelbeLixBillingRepository db)
        {
            this.db = (BillingDbContext)db;
        }
    }
}
