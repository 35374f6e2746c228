/*
 * Stores the checkpoint of each processor as a State row addressed by name. Each row carries a
 * numeric cursor, a string cursor, a last seen time and a last processed time. It also answers
 * master lease questions from MasterDetails. Every public method creates and disposes its own
 * repository, so calls share no context. Reading a name that has no row yet creates and saves one,
 * so the first read has a side effect. The async methods do their work synchronously and return
 * tasks that are already complete.
 */
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Contracts;
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Threading.Tasks;
using State = SelbeLix.WAP.Billing.Common.DataContracts.State;

namespace SelbeLix.WAP.Billing.UsageAggregator
{
    /// <summary>
    /// The processors' checkpoints and master leases, kept in the billing database (State and
    /// MasterDetails tables); every call works on a repository of its own.
    /// </summary>
    public class StateManager : IStateManager
    {
        private readonly ISelbeLixBillingRepositoryFactory _repoFactory;

        public StateManager(ISelbeLixBillingRepositoryFactory repoFactory)
        {
            _repoFactory = repoFactory;
        }

        private static IState GetOrAddState(ISelbeLixBillingRepository db, string stateName)
        {
            // A new state starts at the minimum SQL datetime, so its first run takes everything.
            return db.GetFirstOrDefaultState(stateName)
                ?? db.AddState(new State(stateName) { LastProcessedTime = SqlDateTime.MinValue.Value });
        }

        /// <summary>
        /// Loads or creates the row, applies the change and saves, all in one repository. Each
        /// setter overwrites only the fields its lambda assigns. For example, SetLastUsageId leaves
        /// LastUsageIdData and LastProcessedTime untouched.
        /// </summary>
        private void Change(string stateName, Action<IState> change)
        {
            using (var db = _repoFactory.Create())
            {
                change(GetOrAddState(db, stateName));
                db.SaveChanges();
            }
        }

        public Task<long> GetLastUsageIdAsync(string stateName)
        {
            // Goes through GetState, so reading an unknown name also creates its row.
            return Task.FromResult(GetState(stateName).LastUsageId);
        }

        public Task<string> GetLastUsageIdDataAsync(string stateName)
        {
            return Task.FromResult(GetState(stateName).LastUsageIdData);
        }

        public Task<bool> IsMaster(string type, string identifier, TimeSpan expirationDelta)
        {
            using (var db = _repoFactory.Create())
            {
                // The answer is computed before the repository is disposed. The lease rules
                // themselves live in the repository.
                return Task.FromResult(db.IsMaster(type, identifier, expirationDelta));
            }
        }

        public Task ReleaseMaster(string type, string identifier)
        {
            using (var db = _repoFactory.Create())
            {
                var master = db.FindMasterDetails(type);
                // Only the current holder can release the lease, and its identifier is compared
                // ignoring case. For anyone else the call does nothing and still completes.
                if (master != null && string.Equals(master.Identifier, identifier, StringComparison.OrdinalIgnoreCase))
                {
                    db.RemoveMasterDetails(master);
                    db.SaveChanges();
                }
            }
            return Task.FromResult(true);
        }

        public Task SetLastUsageIdAsync(string stateName, long lastId, DateTime? lastSeenTime)
        {
            SetLastUsageId(stateName, lastId, lastSeenTime);
            return Task.FromResult(true);
        }

        public Task SetLastUsageIdDataAsync(string stateName, string lastId, DateTime? lastSeenTime)
        {
            SetLastUsageIdData(stateName, lastId, lastSeenTime);
            return Task.FromResult(true);
        }

        public void SetLastUsageId(string stateName, long lastId, DateTime? lastSeenTime)
        {
            // Passing a null time clears LastSeenTime.
            Change(stateName, s => { s.LastUsageId = lastId; s.LastSeenTime = lastSeenTime; });
        }

        public void SetLastUsageIdData(string stateName, string lastId, DateTime? lastSeenTime)
        {
            Change(stateName, s => { s.LastUsageIdData = lastId; s.LastSeenTime = lastSeenTime; });
        }

        public ICollection<IState> GetStates()
        {
            using (var db = _repoFactory.Create())
            {
                return db.GetStates();
            }
        }

        public IState GetState(string stateName)
        {
            using (var db = _repoFactory.Create())
            {
                var state = GetOrAddState(db, stateName);
                db.SaveChanges();
                // The returned object is no longer tied to a live repository, so changing it saves
                // nothing. Use the setters instead.
                return state;
            }
        }

        public void UpdateState(string stateName, DateTime lastProcessedTime)
        {
            // Changes only LastProcessedTime.
            Change(stateName, s => s.LastProcessedTime = lastProcessedTime);
        }

        public void UpdateUsageState(string stateName, long lastId, DateTime lastProcessedTime)
        {
            // Leaves LastSeenTime as it was. The overload below also sets it.
            Change(stateName, s => { s.LastUsageId = lastId; s.LastProcessedTime = lastProcessedTime; });
        }

        public void UpdateUsageState(string stateName, long lastId, DateTime lastProcessedTime, DateTime lastSeenTime)
        {
            Change(stateName, s => { s.LastUsageId = lastId; s.LastProcessedTime = lastProcessedTime; s.LastSeenTime = lastSeenTime; });
        }
    }
}
