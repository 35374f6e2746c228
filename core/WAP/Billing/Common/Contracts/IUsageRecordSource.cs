/*
 * Fetches usage records in batches after an Int64 lastId, the same type that IStateManager stores
 * as LastUsageId. Sources are IDisposable.
 */
using System;
using System.Threading.Tasks;

using SelbeLix.Billing.Contracts;

namespace SelbeLix.WAP.Billing.Common.Contracts
{
    public interface IUsageRecordSource : IDisposable
    {
        Task<UsageRecordList> GetRecordsAsync(Int64 lastId, Int32 batchSize, Boolean isTest = false);
    }
}
