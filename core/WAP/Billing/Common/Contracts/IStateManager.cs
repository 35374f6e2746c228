/*
 * Reads and writes named progress state, where the last usage id is an Int64 or a String. It also
 * arbitrates a master role per type and identifier with an expiry span. The setters come in both
 * Task-returning and blocking forms that take the same arguments.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SelbeLix.WAP.Billing.Common.Contracts
{
    public interface IStateManager
    {
        Task<Int64> GetLastUsageIdAsync(String stateName);

        Task<String> GetLastUsageIdDataAsync(String stateName);

        /// <summary>
        /// ReleaseMaster takes the same type and identifier pair as IsMaster, without the expiry
        /// span.
        /// </summary>
        Task<Boolean> IsMaster(String type, string identifier, TimeSpan expirationDelta);

        Task ReleaseMaster(String type, String identifier);
        
        Task SetLastUsageIdAsync(String stateName, Int64 lastId, DateTime? lastSeenTime);

        Task SetLastUsageIdDataAsync(String stateName, String lastId, DateTime? lastSeenTime);

        void SetLastUsageId(String stateName, Int64 lastId, DateTime? lastSeenTime);

        void SetLastUsageIdData(String stateName, String lastId, DateTime? lastSeenTime);

        ICollection<IState> GetStates();

        IState GetState(String stateName);

        void UpdateState(String stateName, DateTime lastProcessedTime);

        void UpdateUsageState(String stateName, Int64 lastId, DateTime lastProcessedTime);

        /// <summary>
        /// This overload takes a non-nullable lastSeenTime, while the Set methods take DateTime?
        /// and IState.LastSeenTime is nullable.
        /// </summary>
        void UpdateUsageState(String stateName, Int64 lastId, DateTime lastProcessedTime, System.DateTime lastSeenTime);
    }
}
