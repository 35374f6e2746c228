/*
 * Wraps single repository operations so that each call creates its own repository from the factory
 * and disposes it before returning. The two update methods call SaveChanges before returning the
 * operation's result. SaveChanges runs even when that result is false. The status query only reads
 * and saves nothing.
 */
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.DataContracts;
using System;

namespace SelbeLix.Billing.WAP.Services
{
    public class UsageService
    {
        private readonly ISelbeLixBillingRepositoryFactory _repositoryFactory;

        public UsageService(ISelbeLixBillingRepositoryFactory repositoryFactory)
        {
            this._repositoryFactory = repositoryFactory;
        }

        public UsageAggregationStatus GetUsageAggregationStatus()
        {
            using (var db = this._repositoryFactory.Create())
            {
                return db.GetUsageAggregationStatus();
            }
        }

        public bool UpdateResourceNameForAzureStackRawUsage(DateTime startTime)
        {
            using (var db = this._repositoryFactory.Create())
            {
                var result = db.UpdateResourceNameForAzureStackRawUsage(startTime);
                // The repository call alone does not persist anything, and disposing without
                // SaveChanges would discard the update.
                db.SaveChanges();
                return result;
            }
        }

        public bool AddNewPropertyForAllAzureStackMeters(int profileId, string key, string value)
        {
            using (var db = this._repositoryFactory.Create())
            {
                var result = db.AddNewPropertyForAllAzureStackMeters(profileId, key, value);
                db.SaveChanges();
                return result;
            }
        }
    }
}
