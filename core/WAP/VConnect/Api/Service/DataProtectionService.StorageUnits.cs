/*
 * Passes the scope id of the Data Domain manager's connection into the DD Boost storage unit list
 * and delete calls, so callers give only the unit name.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using SelbeLix.WAP.VConnect.DataContracts.DataDomain;
using SelbeLix.WAP.VConnect.Api.DataContext;

namespace SelbeLix.WAP.VConnect.Api.Service
{
    public partial class DataProtectionService
    {
        /// <summary>
        /// The DD Boost storage units of the tenant unit of the connection's subscription.
        /// </summary>
        public Task<List<StorageUnit>> ListDdBoostStorageUnits(VConnectDataContext context)
        {
            return ListDDBoostStorageUnits(_dataDomainManager.Connection.ScopeId);
        }

        public async Task<string> DeleteDdBoostStorageUnit(string storageUnitName)
        {
            // The name is returned only after the awaited delete finishes, and an exception from
            // it reaches the caller instead.
            await DeleteDDBoostStorageUnit(_dataDomainManager.Connection.ScopeId, storageUnitName);
            return storageUnitName;
        }
    }
}
