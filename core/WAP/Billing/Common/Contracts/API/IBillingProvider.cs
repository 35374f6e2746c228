/*
 * Contract for a named billing provider whose asynchronous CreateSubscription takes the new
 * account details, a billing repository and an account helper, and returns an object.
 */
using Microsoft.WindowsAzure.Server.Management;
using System.Threading.Tasks;
using WAPBilling.Common.DataContracts;

namespace SelbeLix.WAP.Billing.Common.Contracts.API
{
    public interface IBillingProvider
    {
        string ProviderName { get; }

        Task<object> CreateSubscription(NewAccountDetails account, ISelbeLixBillingRepository repo, IBillingProviderAccountHelper accountHelper);
    }
}
