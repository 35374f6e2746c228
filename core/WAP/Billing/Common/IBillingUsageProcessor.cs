/*
 * Adapter contract that takes a UsageRecordList and asynchronously returns an
 * IBillingUsageProcessorResult.
 */
using SelbeLix.Billing.Contracts;
using SelbeLix.WAP.Billing.Common.Contracts;
using System.Threading.Tasks;

namespace SelbeLix.WAP.Billing.Common
{
    public interface IBillingUsageProcessor : IBillingAdapter
    {
        Task<IBillingUsageProcessorResult> ProcessUsageRecordsAsync(UsageRecordList records);
    }
}
