/*
 * Simulation state lives only in a dictionary keyed by state name. Every getter and setter goes
 * through GetFirstOrDefaultState, so reading or writing an unknown name creates that state on the
 * spot. Setters change the cached object in place, so an IState handed out earlier shows later
 * updates. The async methods finish at once through Task.FromResult, with no I/O.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using SelbeLix.WAP.Billing.Common;
using SelbeLix.WAP.Billing.Common.Contracts;
using SelbeLix.WAP.Billing.Common.DataContracts;
using State = SelbeLix.WAP.Billing.Common.DataContracts.State;
using System.Data.SqlTypes;

namespace SelbeLix.WAP.Billing.UsageAggregator.Simulation
{
    /// <summary>
    /// In-memory state store for simulation; nothing survives a restart and every caller is treated
    /// as master.
    /// </summary>
    public class SimulationStateManager : IStateManager
    {
        /// <summary>
        /// The default string comparer is used, so names are case-sensitive: "Usage" and "usage"
        /// are two separate states. A null name throws from the dictionary.
        /// </summary>
        protected readonly Dictionary<string, IState> stateCache = new Dictionary<string, IState>();

        /// <summary>
        /// This never returns null. A missing name is added first, so this lookup also creates
        /// states for every method below.
        /// </summary>
        public IState GetFirstOrDefaultState(string stateName)
        {
            if (!stateCache.ContainsKey(stateName))
            {
                // New states start at the minimum SQL datetime so the first run processes
                // everything from the earliest time a SQL column can hold.
                stateCache.Add(stateName, new State(stateName) { LastProcessedTime = SqlDateTime.MinValue.Value });
            }

            return stateCache[stateName];
        }

        public IState AddState(IState state)
        {
            // An existing state wins; the passed one is ignored and the cached one returned.
            if (!stateCache.ContainsKey(state.StateName))
            {
                stateCache.Add(state.StateName, state);
            }

            return stateCache[state.StateName];
        }

        /// <summary>
        /// Only LastProcessedTime changes. LastUsageId and LastSeenTime keep their values.
        /// </summary>
        public void UpdateState(string stateName, DateTime lastProcessedTime)
        {
            var state = this.GetFirstOrDefaultState(stateName);
            state.LastProcessedTime = lastProcessedTime;
        }

        /// <summary>
        /// For a name never written, this returns whatever the State constructor leaves in
        /// LastUsageId.
        /// </summary>
        public Task<long> GetLastUsageIdAsync(string stateName)
        {
            var state = this.GetFirstOrDefaultState(stateName);
            return Task.FromResult(state.LastUsageId);
        }

        public Task<string> GetLastUsageIdDataAsync(string stateName)
        {
            var state = this.GetFirstOrDefaultState(stateName);
            return Task.FromResult(state.LastUsageIdData);
        }

        public Task<bool> IsMaster(string type, string identifier, TimeSpan expirationDelta)
        {
            // Always master, so simulated runs never wait on leader election.
            return Task.FromResult(true);
        }

        /// <summary>
        /// Nothing is held, so release does nothing and returns a task that is already complete.
        /// </summary>
        public Task ReleaseMaster(string type, string identifier)
        {
            return Task.FromResult(true);
        }

        /// <summary>
        /// A null lastSeenTime is stored as null and overwrites an earlier value. The sync
        /// SetLastUsageId below does the same writes.
        /// </summary>
        public Task SetLastUsageIdAsync(string stateName, long lastId, DateTime? lastSeenTime)
        {
            var state = this.GetFirstOrDefaultState(stateName);
            state.LastUsageId = lastId;
            state.LastSeenTime = lastSeenTime;
            return Task.FromResult(true);
        }

        public Task SetLastUsageIdDataAsync(string stateName, string lastIdData, DateTime? lastSeenTime)
        {
            var state = this.GetFirstOrDefaultState(stateName);
            state.LastUsageIdData = lastIdData;
            state.LastSeenTime = lastSeenTime;
            return Task.FromResult(true);
        }

        public void SetLastUsageId(string stateName, long lastId, DateTime? lastSeenTime)
        {
            var state = this.GetFirstOrDefaultState(stateName);
            state.LastUsageId = lastId;
            state.LastSeenTime = lastSeenTime;
        }

        /// <summary>
        /// This sets only the string marker and the seen time, leaving the numeric LastUsageId
        /// alone.
        /// </summary>
        public void SetLastUsageIdData(string stateName, string lastIdData, DateTime? lastSeenTime)
        {
            var state = this.GetFirstOrDefaultState(stateName);
            state.LastUsageIdData = lastIdData;
            state.LastSeenTime = lastSeenTime;
        }

        public ICollection<IState> GetStates()
        {
            // Live view of the cache; later additions show through it.
            return this.stateCache.Values;
        }

        /// <summary>
        /// This is the same as GetFirstOrDefaultState, so it also never returns null and creates
        /// missing states.
        /// </summary>
        public IState GetState(string stateName)
        {
            return this.GetFirstOrDefaultState(stateName);
        }

        /// <summary>
        /// This overload leaves LastSeenTime untouched. The overload below also sets it.
        /// </summary>
        public void UpdateUsageState(string stateName, long lastId, DateTime lastProcessedTime)
        {
            var state = this.GetFirstOrDefaultState(stateName);
            state.LastUsageId = lastId;
            state.LastProcessedTime = lastProcessedTime;
        }

        public void UpdateUsageState(string stateName, long lastId, DateTime lastProcessedTime, DateTime lastSeenTime)
        {
            var state = this.GetFirstOrDefaultState(stateName);
            state.LastUsageId = lastId;
            state.LastProcessedTime = lastProcessedTime;
            state.LastSeenTime = lastSeenTime;
        }
    }
}
