/*
 * The storage side of state management: list, find and add IState records, find and remove master
 * details, read a storage time and check the master role. It adds IRepository saves and
 * IDisposable cleanup.
 */
using System;
using System.Collections.Generic;

namespace SelbeLix.WAP.Billing.Common.Contracts
{
    public interface IStateManagerPersistenceProvider : IRepository, IDisposable
    {
        ICollection<IState> GetStates();

        IState GetFirstOrDefaultState(String stateName);

        IState AddState(IState state);

        IMasterDetails FindMasterDetails(String type);

        void RemoveMasterDetails(IMasterDetails master);

        DateTime GetStorageTime();

        /// <summary>
        /// This check is blocking, while IStateManager.IsMaster takes the same arguments and
        /// returns Task&lt;Boolean&gt;.
        /// </summary>
        Boolean IsMaster(String type, String identifier, TimeSpan expirationDelta);
    }
}
