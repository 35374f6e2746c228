/*
 * Disposable usage collector contract: call Initialize with settings and a logger first, then
 * request records asynchronously for each input.
 */
using SelbeLix.Billing.Contracts;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace SelbeLix.Billing.UsageExtensions
{
    public interface IUsageCollector : IDisposable
    {
        CollectorDetails Details { get; }

        void Initialize(IDictionary<string, string> initSettings, ILog logger);

        Task<UsageCollectionResult> GetRecordsAsync(UsageCollectionInput input);

    }
}
