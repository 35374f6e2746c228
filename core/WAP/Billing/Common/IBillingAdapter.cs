/*
 * Shared asynchronous initialization contract, extended by the notification, pricing and usage
 * interfaces.
 */
using System.Threading.Tasks;

namespace SelbeLix.WAP.Billing.Common
{
    public interface IBillingAdapter
    {
        Task InitializeAsync();
    }
}
